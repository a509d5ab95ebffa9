using System;
using System.Globalization;
using QuabeVik.Core.Enumerations;
using Xamarin.Forms;

namespace Common.Services
{
    /// <summary>
    /// Shows an enum value as its display description, and turns a picked description back into the value.
    /// </summary>
    public class EnumDescriptionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => (value as Enum)?.GetDescription();

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => value == null ? null : EnumExtensions.GetEnumFromDescription((string)value, targetType);
    }
}

using System;
using System.Reflection;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeVik
{
    /// <summary>
    /// Looks a page's text up by key in the app's string resources; an unknown key shows as itself.
    /// </summary>
    [ContentProperty(nameof(Text))]
    public class TranslateExtension : IMarkupExtension
    {
        private static readonly ResourceManager resources =
            new ResourceManager("QuabeVik.Resources.AppResources", typeof(TranslateExtension).GetTypeInfo().Assembly);

        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return Text == null ? "" : resources.GetString(Text) ?? Text;
        }
    }
}

using System.Linq;
using Common.ViewModels;
using Common.Views;
using QuabeVik.Core.Enumerations;
using QuabeVik.ViewModels;
using Xamarin.Forms;

namespace QuabeVik.Views
{
    /// <summary>
    /// Settings Page
    /// </summary>
    public partial class SettingsPage : ContentPage
    {
        public SettingsPage()
        {
            this.InitializeComponent();
            // The pickers list the enums' display descriptions; the converter maps the choice back.
            this.encodingPicker.ItemsSource = EnumExtensions.GetDescriptions(typeof(EncodingType)).ToList();
            this.padLocationPicker.ItemsSource = EnumExtensions.GetDescriptions(typeof(PadLocation)).ToList();
            this.BindWithLifeCycle(Locate.ViewModel<SettingsViewModel>());
        }
    }
}

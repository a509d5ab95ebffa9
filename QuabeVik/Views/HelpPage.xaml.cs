using Common.ViewModels;
using Common.Views;
using QuabeVik.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeVik.Views
{
    /// <summary>
    /// Help Page
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HelpPage : ContentPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HelpPage"/> class.
        /// </summary>
        public HelpPage()
        {
            this.InitializeComponent();
            // The WebViewer writes its navigation and refresh commands into this view model
            // through OneWayToSource bindings.
            this.BindWithLifeCycle(Locate.ViewModel<HelpViewModel>());
        }
    }
}

using Common.ViewModels;
using Common.Views;
using QuabeVik.ViewModels;
using Xamarin.Forms;

namespace QuabeVik.Views
{
    /// <summary>
    /// Main page of the app; reads, writes and shows scanned tag ids.
    /// </summary>
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MainPage"/> class.
        /// </summary>
        public MainPage()
        {
            this.InitializeComponent();
            // XAML binds the tag writer, commands and messages by name; they must match this view
            // model's property names.
            this.BindWithLifeCycle(Locate.ViewModel<MainViewModel>());
        }
    }
}

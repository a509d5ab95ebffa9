/*
 * Uses the registered ConnectViewModel as the binding context and tells it when the page appears
 * or disappears.
 */
using Common.ViewModels;
using Xamarin.Forms;

namespace Common.Views
{
    public partial class ConnectPage : ContentPage
    {
        public ConnectPage()
        {
            this.InitializeComponent();
            this.BindWithLifeCycle(Locate.ViewModel<ConnectViewModel>());
        }
    }
}

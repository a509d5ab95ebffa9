using Common.ViewModels;
using Xamarin.Forms;

namespace Common.Views
{
    public static class LifeCycle
    {
        /// <summary>
        /// Makes the view model the page's binding context and, when it is an <see cref="ILifeCycle"/>, tells it
        /// when the page appears and disappears.
        /// </summary>
        public static void BindWithLifeCycle(this Page page, object viewModel)
        {
            page.BindingContext = viewModel;
            if (viewModel is ILifeCycle lifeCycle)
            {
                page.Appearing += (sender, e) => lifeCycle.Shown();
                page.Disappearing += (sender, e) => lifeCycle.Hidden();
            }
        }
    }

    /// <summary>
    /// Holds a page's content; the page's view model follows the page's life cycle through BindWithLifeCycle.
    /// </summary>
    public class LifeCycleContentView : ContentView
    {
    }
}

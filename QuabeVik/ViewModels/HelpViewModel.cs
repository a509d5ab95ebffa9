/*
 * Drives the help page: it builds an HTML web view source whose base URL comes from the injected
 * IBaseUrl, loads the markup from Help.html on a serial queue, and then publishes the result
 * through WebViewSource. Back and forward navigation are not done here. The commands call
 * delegates that the owner of this view model assigns to GoBack, CanGoBack, GoForward and
 * CanGoForward. The ILifeCycle methods Hidden and Shown are empty.
 */
using System;
using System.Windows.Input;
using Common.ViewModels;
using Dispatch;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Xamarin.Forms;

namespace QuabeVik.ViewModels
{
    public class HelpViewModel : ViewModelBase, ILifeCycle
    {
        /// <summary>
        /// Key used with the navigation service to open this page.
        /// </summary>
        public static string NavigationKey => "HelpPage";

        public HelpViewModel(QuabeVik.Core.Helpers.IBaseUrl baseUrl,
            SerialQueue serialQueue)
        {
            this.backCommand = new RelayCommand(this.Back, CanGoBack, false);
            this.forwardCommand = new RelayCommand(this.Forward);
            this.homeCommand = new RelayCommand(this.Home);

            // The base URL is set right away, but the markup is filled in later on the queue.
            HtmlWebViewSource htmlSource = new HtmlWebViewSource();
            htmlSource.BaseUrl = baseUrl.Get();

            // The source is assigned to WebViewSource only after Html is set, so the view gets a
            // complete source in one change notification. If GetContent throws, WebViewSource
            // stays null.
            serialQueue.DispatchAsync(() =>
            {
                try
                {
                    htmlSource.Html = baseUrl.GetContent("Help.html");
                }
                catch (Exception e)
                {
                    throw e;
                }
                WebViewSource = htmlSource;
            });
        }

        public ICommand homeCommand {get;private set;}

        public void Home()
        {
            
        }

        public ICommand backCommand {get;private set;}

        /// <summary>
        /// Invokes the CanGoBack and GoBack delegates. Both must be assigned before this runs, or
        /// invoking a null delegate throws.
        /// </summary>
        public void Back()
        {
            if (CanGoBack())
            {
                GoBack();
            }
        }
        
        /// <summary>
        /// Works like Back, and has the same need for CanGoForward and GoForward to be assigned.
        /// </summary>
        public void Forward()
        {
            if (CanGoForward())
            {
                GoForward();
            }
        }
        
        public ICommand forwardCommand {get;private set;}
        
        private Xamarin.Forms.WebViewSource webViewSource;
        public Xamarin.Forms.WebViewSource WebViewSource
        {
            get
            {
                return webViewSource;
            }
            set
            {
                // Assigning the same instance again raises no change notification.
                if (webViewSource == value)
                {
                    return;
                }
                webViewSource = value;
                RaisePropertyChanged(nameof(WebViewSource));
            }
        }

        private Action _refresh;
        public Action Refresh
        {
            get
            {
                return _refresh;
            }
            set
            {
                // Unlike the navigation delegates below, assigning Refresh raises a change
                // notification.
                Set(ref _refresh, value, false, nameof(Refresh));
            }
        }

        private Action _goBack;
        /// <summary>
        /// Plain storage with no change notification. The view reads it at call time, so
        /// reassigning it takes effect on the next Back.
        /// </summary>
        public Action GoBack
        {
            get
            {
                return _goBack;
            }
            set
            {
                _goBack = value;
            }
        }

        private Func<bool> _canGoBack;
        public Func<bool> CanGoBack
        {
            get
            {
                return _canGoBack;
            }
            set
            {
                _canGoBack = value;
            }
        }

        private Action _goForward;
        public Action GoForward
        {
            get
            {
                return _goForward;
            }
            set
            {
                _goForward = value;
            }
        }

        private Func<bool> _canGoForward;
        public Func<bool> CanGoForward
        {
            get
            {
                return _canGoForward;
            }
            set
            {
                _canGoForward = value;
            }
        }

        public void Hidden()
        {
        }

        public void Shown()
        {
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Views;
using Xamarin.Forms;

namespace Common.Services
{
    /// <summary>
    /// Navigates a <see cref="NavigationPage"/> between pages configured against their keys.
    /// </summary>
    public class NavigationService : INavigationService
    {
        private readonly Dictionary<string, Type> pagesByKey = new Dictionary<string, Type>();
        private NavigationPage navigation;

        /// <summary>
        /// The key of the page on top, or null for a page that has no key (the root).
        /// </summary>
        public string CurrentPageKey
        {
            get
            {
                var pageType = navigation?.CurrentPage?.GetType();
                return pagesByKey.Where(x => x.Value == pageType).Select(x => x.Key).FirstOrDefault();
            }
        }

        public void Configure(string pageKey, Type pageType)
        {
            pagesByKey[pageKey] = pageType;
        }

        public void Initialize(NavigationPage navigationPage)
        {
            navigation = navigationPage;
        }

        public void GoBack()
        {
            navigation.PopAsync();
        }

        public void NavigateTo(string pageKey)
        {
            NavigateTo(pageKey, null);
        }

        public void NavigateTo(string pageKey, object parameter)
        {
            var page = parameter == null
                ? Activator.CreateInstance(pagesByKey[pageKey])
                : Activator.CreateInstance(pagesByKey[pageKey], parameter);
            navigation.PushAsync((Page)page);
        }
    }
}

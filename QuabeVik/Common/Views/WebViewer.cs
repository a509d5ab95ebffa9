/*
 * Exposes a web view's navigation as bindable delegates. Each property's default value is created
 * per instance and calls back into that same view. A OneWayToSource binding can then hand the
 * view's back, forward and reload operations to a view model. The view model can call them without
 * holding a reference to the view.
 */
using System;
using Xamarin.Forms;

namespace Common.Views
{
    /// <summary>
    /// A web view that hands its navigation to a view model: each property holds this view's own function by
    /// default, so a OneWayToSource binding passes it on.
    /// </summary>
    public class WebViewer : WebView
    {
        /// <summary>
        /// CanGoBack is read each time the delegate runs, not when the delegate is created, so the
        /// result always reflects the current history.
        /// </summary>
        public static readonly BindableProperty CanGoBackFunctionProperty = BindableProperty.Create(
            nameof(CanGoBackFunction), typeof(Func<bool>), typeof(WebViewer),
            defaultValueCreator: view => (Func<bool>)(() => ((WebViewer)view).CanGoBack));

        /// <summary>
        /// The delegate is bound to this particular view's GoBack, because defaultValueCreator runs
        /// once for each WebViewer instance.
        /// </summary>
        public static readonly BindableProperty GoBackCommandProperty = BindableProperty.Create(
            nameof(GoBackCommand), typeof(Action), typeof(WebViewer),
            defaultValueCreator: view => (Action)((WebViewer)view).GoBack);

        public static readonly BindableProperty CanGoForwardFunctionProperty = BindableProperty.Create(
            nameof(CanGoForwardFunction), typeof(Func<bool>), typeof(WebViewer),
            defaultValueCreator: view => (Func<bool>)(() => ((WebViewer)view).CanGoForward));

        public static readonly BindableProperty GoForwardCommandProperty = BindableProperty.Create(
            nameof(GoForwardCommand), typeof(Action), typeof(WebViewer),
            defaultValueCreator: view => (Action)((WebViewer)view).GoForward);

        /// <summary>
        /// Reload repeats the current page's load.
        /// </summary>
        public static readonly BindableProperty RefreshCommandProperty = BindableProperty.Create(
            nameof(RefreshCommand), typeof(Action), typeof(WebViewer),
            defaultValueCreator: view => (Action)((WebViewer)view).Reload);

        /// <summary>
        /// Assigning a different delegate replaces the view's own, and a OneWayToSource binding
        /// would then pass the assigned delegate on instead.
        /// </summary>
        public Func<bool> CanGoBackFunction
        {
            get { return (Func<bool>)GetValue(CanGoBackFunctionProperty); }
            set { SetValue(CanGoBackFunctionProperty, value); }
        }

        public Action GoBackCommand
        {
            get { return (Action)GetValue(GoBackCommandProperty); }
            set { SetValue(GoBackCommandProperty, value); }
        }

        public Func<bool> CanGoForwardFunction
        {
            get { return (Func<bool>)GetValue(CanGoForwardFunctionProperty); }
            set { SetValue(CanGoForwardFunctionProperty, value); }
        }

        public Action GoForwardCommand
        {
            get { return (Action)GetValue(GoForwardCommandProperty); }
            set { SetValue(GoForwardCommandProperty, value); }
        }

        public Action RefreshCommand
        {
            get { return (Action)GetValue(RefreshCommandProperty); }
            set { SetValue(RefreshCommandProperty, value); }
        }
    }
}

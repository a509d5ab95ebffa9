// Stand-in for Android's WebView behind a Forms WebView: loads its source (HTML, or file:///android_asset/ pages), follows links,
// keeps the back/forward history and reports it through IWebViewController. Shows a page as its text without tags.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace QuabeVik.Stubs.Host
{
    internal class Browser
    {
        private const string AssetRoot = "file:///android_asset/";
        private static readonly ConditionalWeakTable<WebView, Browser> browsers = new ConditionalWeakTable<WebView, Browser>();

        private readonly WebView view;
        private readonly AndroidHost host;
        private readonly List<(string Url, string Html)> history = new List<(string, string)>();
        private int index = -1;
        private WebViewSource loaded;

        private Browser(WebView view, AndroidHost host)
        {
            this.view = view;
            this.host = host;
            view.GoBackRequested += (sender, e) => Go(-1, WebNavigationEvent.Back);
            view.GoForwardRequested += (sender, e) => Go(1, WebNavigationEvent.Forward);
            // Reload only raises Navigated again for the current entry and does not read the page
            // again, where Android's reload loads it anew.
            view.ReloadRequested += (sender, e) => Go(0, WebNavigationEvent.Refresh);
        }

        public static Browser For(WebView view, AndroidHost host)
        {
            Browser browser = browsers.GetValue(view, v => new Browser(v, host));
            browser.Load();
            return browser;
        }

        public string Url => index < 0 ? "(blank)" : history[index].Url;

        public IEnumerable<string> Lines => index < 0 ? new string[0] : TextOf(history[index].Html, new Uri(history[index].Url).Fragment.TrimStart('#'));

        public IEnumerable<(string Text, string Href)> Links => index < 0 ? new (string, string)[0] : Regex
            .Matches(history[index].Html, @"<a\s[^>]*href\s*=\s*""([^""]*)""[^>]*>([\s\S]*?)</a>", RegexOptions.IgnoreCase)
            .Select(m => (string.Join(" ", TextOf(m.Groups[2].Value, "")), m.Groups[1].Value));

        // A new Source replaces what is shown, as loading it into the Android WebView does.
        private void Load()
        {
            if (view.Source == loaded)
            {
                return;
            }
            loaded = view.Source;
            if (loaded is HtmlWebViewSource html && html.Html != null)
            {
                Open(html.BaseUrl ?? AssetRoot, html.Html);
            }
            else if (loaded is UrlWebViewSource url)
            {
                Navigate(url.Url);
            }
        }

        public void Navigate(string href)
        {
            var uri = new Uri(new Uri(index < 0 ? AssetRoot : history[index].Url), href);
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = uri.AbsoluteUri }, uri.AbsoluteUri);
            view.SendNavigating(navigating);
            if (navigating.Cancel)
            {
                return;
            }
            string page = index >= 0 && href.StartsWith("#") ? history[index].Html
                : uri.AbsoluteUri.StartsWith(AssetRoot) ? Read(uri.AbsolutePath.Substring("/android_asset/".Length))
                : "<p>Web page not available: no network on the stand-in phone.</p>";
            Open(uri.AbsoluteUri, page);
        }

        private string Read(string asset)
        {
            // A missing asset throws here, where Android's WebView shows an error page instead.
            using (var reader = new System.IO.StreamReader(host.Assets.Open(Uri.UnescapeDataString(asset))))
            {
                return reader.ReadToEnd();
            }
        }

        private void Open(string url, string html)
        {
            history.RemoveRange(index + 1, history.Count - index - 1);
            history.Add((url, html));
            Go(1, WebNavigationEvent.NewPage);
        }

        private void Go(int step, WebNavigationEvent navigationEvent)
        {
            if (index + step < 0 || index + step >= history.Count)
            {
                return;
            }
            index += step;
            var controller = (IWebViewController)view;
            controller.CanGoBack = index > 0;
            controller.CanGoForward = index < history.Count - 1;
            view.SendNavigated(new WebNavigatedEventArgs(navigationEvent, view.Source, Url, WebNavigationResult.Success));
        }

        // The page's text from the anchor on (the WebView scrolls there), one line per block element.
        private static IEnumerable<string> TextOf(string html, string anchor)
        {
            int at = anchor == "" ? -1 : Regex.Match(html, $@"(id|name)\s*=\s*""{Regex.Escape(anchor)}""").Index;
            // Regex.Match gives Index 0 when the anchor is not found, so the whole page is shown;
            // otherwise the text starts at the tag that holds the id or name.
            html = at > 0 ? html.Substring(html.LastIndexOf('<', at)) : html;
            html = Regex.Replace(html, @"<(head|script|style)\b[\s\S]*?</\1>", "", RegexOptions.IgnoreCase);
            html = Regex.Replace(html, @"<(br|/?p|/?div|/?h\d|/?li|/?ul|/?ol|/?tr|/?table|/?section|/?dt|/?dd)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
            html = Regex.Replace(html, "<[^>]*>", "");
            return WebUtility.HtmlDecode(html).Split('\n').Select(l => Regex.Replace(l, @"\s+", " ").Trim()).Where(l => l != "").ToList();
        }
    }
}

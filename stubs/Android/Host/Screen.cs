// Stand-in for the phone's touch screen: prints the Forms page on top as numbered elements and taps, types, picks and toggles them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace QuabeVik.Stubs.Host
{
    public class Screen
    {
        private readonly AndroidHost host;
        private readonly List<object> numbered = new List<object>();
        private StringBuilder text;

        internal Screen(AndroidHost host)
        {
            this.host = host;
        }

        public Page CurrentPage
        {
            get
            {
                var modals = host.Application?.MainPage?.Navigation.ModalStack;
                Page page = modals?.Count > 0 ? modals[modals.Count - 1] : host.Application?.MainPage;
                while (page is IPageContainer<Page> container && container.CurrentPage != null)
                {
                    page = container.CurrentPage;
                }
                return page;
            }
        }

        // The page on top: its title, then each visible element numbered for Tap/Type/Pick/Toggle. Runs on the main loop.
        public string Render() => host.Loop.Invoke(() =>
        {
            numbered.Clear();
            text = new StringBuilder();
            Page page = CurrentPage;
            text.AppendLine($"=== {page?.Title} ===");
            foreach (ToolbarItem item in page?.ToolbarItems ?? new List<ToolbarItem>())
            {
                Add(item, "toolbar: " + item.Text);
            }
            if (page != null)
            {
                Walk(page);
            }
            foreach (string alert in host.OpenAlerts)
            {
                text.AppendLine("  (open alert) " + alert);
            }
            return text.ToString();
        });

        private void Add(object item, string line)
        {
            numbered.Add(item);
            text.AppendLine($"  [{numbered.Count}] {line}{(item is VisualElement v && !v.IsEnabled ? " (disabled)" : "")}");
        }

        private void Walk(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            switch (element)
            {
                case Label label:
                    string labelText = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
                    if (!string.IsNullOrEmpty(labelText))
                    {
                        Add(label, "label: " + labelText);
                    }
                    return;
                case InputView input when input is Entry || input is Editor:
                    string placeholder = (input as Entry)?.Placeholder ?? (input as Editor)?.Placeholder;
                    Add(input, "entry: " + (string.IsNullOrEmpty(input.Text) ? $"({placeholder})" : input.Text) + (input.IsReadOnly ? " (read only)" : ""));
                    return;
                case Switch toggle:
                    Add(toggle, "switch: " + (toggle.IsToggled ? "on" : "off"));
                    return;
                case CheckBox check:
                    Add(check, "check box: " + (check.IsChecked ? "on" : "off"));
                    return;
                case Picker picker:
                    Add(picker, $"picker{(string.IsNullOrEmpty(picker.Title) ? "" : " " + picker.Title)}: {picker.SelectedItem ?? "(none)"}  items: " + string.Join(", ", picker.Items.Select((item, i) => $"{i} {item}")));
                    return;
                case Button button:
                    Add(button, "button: " + button.Text);
                    return;
                case ImageButton imageButton:
                    Add(imageButton, "image button");
                    return;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning)
                    {
                        text.AppendLine("  (busy)");
                    }
                    return;
                case ListView list:
                    var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                    // Every row is numbered, including rows that a real screen would show only
                    // after scrolling.
                    for (int i = 0; i < cells.Count; i++)
                    {
                        Add(new ListRow { List = list, Index = i }, "list item: " + CellText(cells[i]));
                    }
                    return;
                case WebView web:
                    Browser browser = Browser.For(web, host);
                    Add(web, "web view: " + browser.Url);
                    // What fits on the screen: the first lines from where the page is scrolled to.
                    foreach (string line in browser.Lines.Take(8))
                    {
                        text.AppendLine("        " + line);
                    }
                    if (browser.Lines.Count() > 8)
                    {
                        text.AppendLine($"        ({browser.Lines.Count() - 8} more lines)");
                    }
                    foreach (var link in browser.Links)
                    {
                        Add(new Link { Browser = browser, Href = link.Href }, $"link: {link.Text} -> {link.Href}");
                    }
                    return;
            }
            if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
            {
                Add(view, "tap area:");
            }
            foreach (Element child in ((IElementController)element).LogicalChildren)
            {
                Walk(child);
            }
        }

        private static string CellText(Cell cell)
        {
            switch (cell)
            {
                case TextCell textCell:
                    return textCell.Text + (string.IsNullOrEmpty(textCell.Detail) ? "" : " / " + textCell.Detail);
                case ViewCell viewCell:
                    return string.Join(" | ", Labels(viewCell.View).Where(t => !string.IsNullOrEmpty(t)));
                default:
                    return cell.BindingContext?.ToString();
            }
        }

        private static IEnumerable<string> Labels(Element element) => element is Label label
            ? new[] { label.Text }
            : ((IElementController)element).LogicalChildren.SelectMany(Labels);

        private object Item(int n) => n >= 1 && n <= numbered.Count ? numbered[n - 1] : throw new ArgumentException($"no element {n} on the screen");

        // A button's command and Clicked, a list row's selection and ItemTapped, a web link, else the nearest tap gesture.
        public void Tap(int n) => host.Loop.Invoke(() =>
        {
            switch (Item(n))
            {
                case IButtonController button:
                    // Only Clicked is sent here, while a finger on a real Android button also
                    // sends Pressed and Released.
                    button.SendClicked();
                    return;
                case ToolbarItem item:
                    ((IMenuItemController)item).Activate();
                    return;
                case ListRow row:
                    row.List.NotifyRowTapped(row.Index, null);
                    return;
                case Link link:
                    link.Browser.Navigate(link.Href);
                    return;
            }
            for (var element = (Element)Item(n); element != null; element = element.Parent)
            {
                var tap = (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                if (tap != null)
                {
                    tap.SendTapped((View)element);
                    return;
                }
            }
            host.Output("[tap] nothing there reacts to a tap");
        });

        // Focuses the entry, sets its text, completes it and leaves it, as the soft keyboard would.
        public void Type(int n, string value) => host.Loop.Invoke(() =>
        {
            // Read-only and disabled entries are typed into too, though a real keyboard cannot
            // change them, and TextChanged comes once for the whole text rather than once per
            // keystroke.
            var input = (InputView)Item(n);
            input.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            input.Text = value;
            (input as Entry)?.SendCompleted();
            input.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
        });

        public void Pick(int n, int index) => host.Loop.Invoke(() => ((Picker)Item(n)).SelectedIndex = index);

        public void Toggle(int n) => host.Loop.Invoke(() =>
        {
            if (Item(n) is CheckBox check)
            {
                check.IsChecked = !check.IsChecked;
            }
            else
            {
                ((Switch)Item(n)).IsToggled = !((Switch)Item(n)).IsToggled;
            }
        });

        // The first web view on the page asks to go back or forward, as its own buttons would.
        public void WebBack() => host.Loop.Invoke(() => FirstWebView()?.GoBack());

        public void WebForward() => host.Loop.Invoke(() => FirstWebView()?.GoForward());

        private WebView FirstWebView() => numbered.OfType<WebView>().FirstOrDefault();

        private class ListRow
        {
            public ListView List;
            public int Index;
        }

        private class Link
        {
            public Browser Browser;
            public string Href;
        }
    }
}

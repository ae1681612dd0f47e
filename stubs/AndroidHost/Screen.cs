// The phone's screen for the host: the page on top, its toolbar and menu, each visible view with
// what it shows, and the open alerts; and the touches the host's commands make on it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Android;
using SafetyApp.Core.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace LanriNo.AndroidHost
{
    internal static class Screen
    {
        /// <summary>
        /// The page the user sees: the top modal page or the main page, down through navigation,
        /// tabs and carousels to the current page.
        /// </summary>
        public static Page Top()
        {
            Page page = Application.Current?.MainPage;
            page = page?.Navigation.ModalStack.LastOrDefault() ?? page;
            while (page is IPageContainer<Page> container && container.CurrentPage != null)
            {
                page = container.CurrentPage;
            }
            return page;
        }

        /// <summary>
        /// The page shows that it is waiting: a running activity indicator, or IsBusy.
        /// </summary>
        public static bool Busy()
        {
            Page page = Top();
            return page != null && (page.IsBusy || Views(page).OfType<ActivityIndicator>().Any(a => a.IsRunning));
        }

        /// <summary>
        /// The open alerts; the screen itself is read on the main thread.
        /// </summary>
        public static string Alerts(IEnumerable<AlertArguments> alerts)
        {
            var text = new StringBuilder();
            lock (alerts)
            {
                foreach (AlertArguments alert in alerts)
                {
                    text.AppendLine($"  alert \"{alert.Title}\": \"{alert.Message}\" [{alert.Accept ?? alert.Cancel}]{(alert.Accept != null ? $" [{alert.Cancel}]" : "")}");
                }
            }
            return text.ToString();
        }

        public static string Describe()
        {
            var text = new StringBuilder();
            Page page = Top();
            if (DeviceHost.Top == null || page == null)
            {
                return "== (no app on screen) ==\n";
            }
            string name = page.Parent is MultiPage<ContentPage> slides
                ? $"{slides.GetType().Name} {slides.Children.IndexOf((ContentPage)page) + 1}/{slides.Children.Count}"
                : page.GetType().Name;
            text.AppendLine($"== {name} \"{page.Title}\"{(DeviceHost.Foreground ? "" : " (in the background)")} ==");
            List<ToolbarItem> items = page.ToolbarItems.ToList();
            if (items.Any(i => i.Order != ToolbarItemOrder.Secondary))
            {
                text.AppendLine($"  toolbar: {string.Join(" ", items.Where(i => i.Order != ToolbarItemOrder.Secondary).Select(i => $"[{i.Text}]"))}");
            }
            if (items.Any(i => i.Order == ToolbarItemOrder.Secondary))
            {
                text.AppendLine($"  menu: {string.Join(" ", items.Where(i => i.Order == ToolbarItemOrder.Secondary).Select(i => $"[{i.Text}]"))}");
            }
            Dictionary<Element, string> names = Names(page);
            foreach (Element view in Views(page))
            {
                string line = Line(view, NameOf(view, names) ?? (view is InputView && view.Parent is Layout ? NameOf(view.Parent, names) : null));
                if (line != null)
                {
                    text.AppendLine("  " + line);
                }
            }
            return text.ToString();
        }

        private static string Line(Element view, string name)
        {
            string id = name != null ? name + " " : "";
            return view switch
            {
                Label label => $"label {id}\"{TextOf(label)}\"",
                Entry entry => $"entry {id}\"{(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text)}\"{(string.IsNullOrEmpty(entry.Text) ? $" ({entry.Placeholder})" : "")}",
                Editor editor => $"editor {id}\"{editor.Text}\"",
                Button button => $"button {id}[{button.Text}]{(button.IsEnabled ? "" : " (disabled)")}",
                Switch toggle => $"switch {id}{(toggle.IsToggled ? "on" : "off")}{(toggle.IsEnabled ? "" : " (disabled)")}",
                Picker picker => $"picker {id}\"{picker.SelectedItem}\" of [{string.Join(", ", picker.Items)}]",
                ListView list => $"list {id}{string.Concat(Rows(list).Select(r => $"\n    - {r}"))}",
                ActivityIndicator busy => busy.IsRunning ? $"busy {id}".TrimEnd() : null,
                ProgressBar bar => $"progress {id}{bar.Progress:P0}",
                Xamarin.Forms.Maps.Map map => $"map {id}centred on {map.VisibleRegion?.Center.Latitude:F5}, {map.VisibleRegion?.Center.Longitude:F5}",
                Image image when image.GestureRecognizers.Count > 0 => $"image {id}{ImageName(image)} (tap)",
                _ => null
            };
        }

        private static string ImageName(Image image) => (image.Source as FileImageSource)?.File;

        private static string TextOf(Label label) => label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;

        private static IEnumerable<string> Rows(ListView list)
        {
            ITemplatedItemsList<Cell> cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            for (int i = 0; i < cells.Count; i++)
            {
                yield return RowText(cells[i]);
            }
        }

        private static string RowText(Cell cell) => cell switch
        {
            TextCell textCell => string.Join(" ", new[] { textCell.Text, textCell.Detail }.Where(t => !string.IsNullOrEmpty(t))),
            ViewCell viewCell => string.Join(" | ", new[] { viewCell.View }.Concat(Views(viewCell.View)).Select(v => v is Label l ? TextOf(l) : v is Switch s ? (s.IsToggled ? "on" : "off") : v is Button b ? $"[{b.Text}]" : null).Where(t => !string.IsNullOrEmpty(t))),
            _ => cell.BindingContext?.ToString()
        };

        /// <summary>
        /// The visible views under an element, depth first; hidden ones and their children are left out.
        /// </summary>
        private static IEnumerable<Element> Views(Element root)
        {
            if (root is ListView)
            {
                yield break;
            }
            foreach (Element child in ((IElementController)root).LogicalChildren)
            {
                if (child is VisualElement visual && !visual.IsVisible)
                {
                    continue;
                }
                yield return child;
                foreach (Element descendant in Views(child))
                {
                    yield return descendant;
                }
            }
        }

        /// <summary>
        /// A page's named views: the fields its XAML declares with x:Name.
        /// </summary>
        private static Dictionary<Element, string> Names(Page page)
        {
            var names = new Dictionary<Element, string>();
            for (Type type = page.GetType(); type != typeof(Page); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    if (typeof(Element).IsAssignableFrom(field.FieldType) && field.GetValue(page) is Element element)
                    {
                        names.TryAdd(element, field.Name);
                    }
                }
            }
            return names;
        }

        private static string NameOf(Element view, Dictionary<Element, string> names) => names.TryGetValue(view, out string n) ? n : view.AutomationId ?? view.StyleId;

        private static bool Matches(Element view, Dictionary<Element, string> names, string name) =>
            (names.TryGetValue(view, out string n) && n == name) || view.AutomationId == name || view.StyleId == name;

        public static T Find<T>(string name) where T : Element
        {
            Page page = Top();
            Dictionary<Element, string> names = Names(page);
            return Views(page).OfType<T>().FirstOrDefault(v => Matches(v, names, name))
                ?? Views(page).Where(v => Matches(v, names, name)).SelectMany(Views).OfType<T>().FirstOrDefault()
                ?? Views(page).OfType<T>().FirstOrDefault(v => v is Button b && b.Text == name)
                ?? throw new InvalidOperationException($"No {typeof(T).Name.ToLowerInvariant()} {name} on the screen.");
        }

        /// <summary>
        /// The named view, which a finger changes only while it is enabled.
        /// </summary>
        public static T FindEnabled<T>(string name) where T : VisualElement
        {
            T view = Find<T>(name);
            return view.IsEnabled ? view : throw new InvalidOperationException($"{name} is disabled.");
        }

        /// <summary>
        /// A tap on a button, a view with a tap gesture, a span of a label, or a toolbar item,
        /// found by name or by its text.
        /// </summary>
        public static void Tap(string target)
        {
            Page page = Top();
            Dictionary<Element, string> names = Names(page);
            foreach (Element view in Views(page))
            {
                bool named = Matches(view, names, target);
                // A match raises only Clicked, which also runs the button's Command. A finger on a
                // real screen raises Pressed and Released around the click, so handlers on those
                // two never run from a tap here.
                if (view is Button button && (named || button.Text == target))
                {
                    if (!button.IsEnabled)
                    {
                        throw new InvalidOperationException($"{target} is disabled.");
                    }
                    ((IButtonController)button).SendClicked();
                    return;
                }
                // The first tap recognizer fires whatever its NumberOfTapsRequired, so a view that
                // needs a double tap on a real screen answers a single tap here.
                if (view is Xamarin.Forms.View tappable && (named || (view is Label l && TextOf(l) == target) || (view is Image i && ImageName(i) == target)) && tappable.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer tap)
                {
                    tap.SendTapped(tappable);
                    return;
                }
                if (view is Label label && label.FormattedText?.Spans.FirstOrDefault(s => s.Text == target) is Span span)
                {
                    span.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(label);
                    return;
                }
            }
            Button rowButton = Views(page).OfType<ListView>().SelectMany(l => ((ITemplatedItemsView<Cell>)l).TemplatedItems).OfType<ViewCell>()
                .SelectMany(c => Views(c.View)).OfType<Button>().FirstOrDefault(b => b.Text == target && b.IsEnabled);
            if (rowButton != null)
            {
                ((IButtonController)rowButton).SendClicked();
                return;
            }
            Menu(target);
        }

        public static void Menu(string text)
        {
            // Secondary items are activated straight away. On Android they sit in the overflow
            // menu, which the user opens first.
            var item = Top().ToolbarItems.FirstOrDefault(i => i.Text == text) ?? throw new InvalidOperationException($"Nothing named {text} on the screen.");
            ((IMenuItemController)item).Activate();
        }

        private static Button s_pressed;

        /// <summary>
        /// A finger down on the named button, or up from it (or from the button it went down on,
        /// when that one has left the screen).
        /// </summary>
        public static void Press(string name, bool down)
        {
            Button button = down || s_pressed == null ? Find<Button>(name) : s_pressed;
            s_pressed = down ? button : null;
            Press(button, down);
        }

        /// <summary>
        /// The emergency button gets the touch as its renderer passes it on.
        /// </summary>
        private static void Press(Button button, bool down)
        {
            // For any other button, press and release raise only Pressed and Released. On a real
            // screen, lifting the finger over the button also clicks it, so Clicked and the
            // Command never run from these two commands.
            if (button is EmergencyButton emergency)
            {
                if (down)
                {
                    emergency.SendPressed();
                }
                else
                {
                    emergency.SendReleased();
                }
            }
            else if (down)
            {
                ((IButtonController)button).SendPressed();
            }
            else
            {
                ((IButtonController)button).SendReleased();
            }
        }

        /// <summary>
        /// A swipe across slides: left brings the next one, right the one before.
        /// </summary>
        public static void Swipe(bool left)
        {
            var slides = Top().Parent as MultiPage<ContentPage> ?? throw new InvalidOperationException("Nothing to swipe on the screen.");
            int index = slides.Children.IndexOf(slides.CurrentPage) + (left ? 1 : -1);
            if (index >= 0 && index < slides.Children.Count)
            {
                slides.CurrentPage = slides.Children[index];
            }
        }

        public static void Select(ListView list, string text)
        {
            ITemplatedItemsList<Cell> cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            for (int i = 0; i < cells.Count; i++)
            {
                if (RowText(cells[i]).Contains(text, StringComparison.OrdinalIgnoreCase))
                {
                    list.NotifyRowTapped(i, cells[i]);
                    return;
                }
            }
            throw new InvalidOperationException($"No row {text}.");
        }
    }
}

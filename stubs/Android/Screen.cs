// Stand-in for the device's screen and touch input: prints the current page as numbered text and
// carries out typed commands (tap, type, pick, ...) on its elements, as a user's finger would.
// Not a renderer.
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Controls.Internals;

namespace DeviceStandIn
{
    public static partial class Phone
    {
        static readonly List<Element> shown = new();
        static readonly Dictionary<Element, string> names = new();
        static readonly ConditionalWeakTable<CollectionView, Dictionary<object, View>> collectionItems = new();
        static AlertArguments alert;

        /// <summary>Every line printed since the last command: the screen, alerts, notifications, logs.</summary>
        public static string Screen { get; private set; } = "";

        internal static void ShowAlert(AlertArguments arguments)
        {
            alert = arguments;
            UI.WaitForUser(true);
            Print($"ALERT {arguments.Title}: {arguments.Message} [yes: {arguments.Accept} / no: {arguments.Cancel}]");
        }

        /// <summary>The visible elements of the current page, in tree order.</summary>
        public static IReadOnlyList<Element> Elements => shown;

        /// <summary>The element of the current page with that x:Name, shown or not.</summary>
        public static Element Named(string name) => names.FirstOrDefault(n => n.Value == name).Key;

        /// <summary>Prints the current page, once the UI thread is idle.</summary>
        public static string Render()
        {
            UI.WaitIdle();
            var lines = new List<string>();
            UI.Invoke(() =>
            {
                shown.Clear();
                names.Clear();
                var page = Window?.Page;
                lines.Add($"== {page?.GetType().Name} ==");
                if (page != null) Walk(page, 0, lines);
            });
            UI.WaitIdle();
            string text = string.Join(Environment.NewLine, lines);
            Print(text);
            return text;
        }

        static void Walk(Element element, int depth, List<string> lines)
        {
            // Hidden, or given no height: nothing of it shows on the phone.
            if (element is VisualElement { IsVisible: false } or VisualElement { HeightRequest: 0 }) return;
            Learn(element);
            // On Android a WebView loads its Source as soon as the property changes. Here the
            // content reaches the platform view only when the page is drawn, and again only when
            // it differs from what was last loaded.
            if (element is WebView web && web.Handler?.PlatformView is Android.Webkit.WebView platform)
            {
                string content = web.Source is HtmlWebViewSource html ? html.Html : (web.Source as UrlWebViewSource)?.Url;
                if (content != platform.Content) platform.Load(content, (web.Source as UrlWebViewSource)?.Url);
            }
            string text = Describe(element);
            if (text != null)
            {
                shown.Add(element);
                string name = names.GetValueOrDefault(element);
                lines.Add($"{new string(' ', depth * 2)}[{shown.Count}] {element.GetType().Name}{(name != null ? " #" + name : "")}{(text.Length > 0 ? " " + text : "")}");
                depth++;
            }
            foreach (var child in Children(element)) Walk(child, depth, lines);
        }

        static IEnumerable<Element> Children(Element element)
        {
            if (element is ListView list)
            {
                var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                for (int i = 0; i < items.Count; i++)
                {
                    Learn(items[i]);
                    yield return items[i] is ViewCell cell ? cell.View : items[i];
                }
                yield break;
            }
            if (element is CollectionView collection)
            {
                // Views are made once per item and kept for the collection's life, not recycled as
                // Android's RecyclerView does. Items that compare equal share one view.
                var cache = collectionItems.GetOrCreateValue(collection);
                foreach (var item in (collection.ItemsSource as IEnumerable) ?? Array.Empty<object>())
                {
                    if (!cache.TryGetValue(item, out var view))
                    {
                        var template = collection.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, collection) : collection.ItemTemplate;
                        view = template?.CreateContent() as View ?? new Label { Text = item?.ToString() };
                        view.BindingContext = item;
                        collection.AddLogicalChild(view);
                        cache[item] = view;
                    }
                    yield return view;
                }
                yield break;
            }
            foreach (var child in ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>()) yield return child;
        }

        /// <summary>Names from each name scope on the way (x:Name in pages, templates and cells).</summary>
        static void Learn(Element element)
        {
            if (NameScope.GetNameScope(element) is NameScope scope &&
                typeof(NameScope).GetField("_names", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(scope) is IDictionary dictionary)
                foreach (DictionaryEntry entry in dictionary)
                    if (entry.Value is Element named) names.TryAdd(named, (string)entry.Key);
        }

        /// <summary>What the user sees of an element; null for plain layout containers.</summary>
        static string Describe(Element element)
        {
            string taps = element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any() ? " (tap)" : "";
            string enabled = element is VisualElement { IsEnabled: false } ? " (disabled)" : "";
            return element switch
            {
                Button b => Quote(b.Text) + enabled,
                ImageButton b => Quote(Source(b.Source)) + enabled,
                Image i => Quote(Source(i.Source)),
                Label l when string.IsNullOrEmpty(l.FormattedText?.ToString() ?? l.Text) => null,
                Label l => Quote(l.FormattedText?.ToString() ?? l.Text) + (l.FormattedText?.Spans.Any(s => s.GestureRecognizers.Count > 0) == true ? " (link)" : "") + taps,
                Entry e => $"= {Quote(e.IsPassword && !string.IsNullOrEmpty(e.Text) ? new string('*', e.Text.Length) : e.Text ?? "")} (placeholder {Quote(e.Placeholder)})" + enabled,
                Editor e => $"= {Quote(e.Text ?? "")} (placeholder {Quote(e.Placeholder)})" + enabled,
                Picker p => $"{Quote(p.Title)} = {Quote(p.SelectedItem == null ? null : p.ItemDisplayBinding == null ? p.SelectedItem.ToString() : p.Items.ElementAtOrDefault(p.SelectedIndex))} of [{string.Join(" | ", p.Items)}]" + enabled,
                CheckBox c => (c.IsChecked ? "[x]" : "[ ]") + enabled,
                DatePicker d => $"= {d.Date:yyyy-MM-dd}" + enabled,
                TimePicker t => $"= {t.Time:hh\\:mm}" + enabled,
                WebView w => $"{(w.Source is HtmlWebViewSource h ? "html " + Quote(CollapseSpace(h.Html)) : "url " + Quote((w.Source as UrlWebViewSource)?.Url))} (height {w.HeightRequest})",
                CollectionView c => $"({(c.SelectionMode == SelectionMode.None ? "" : c.SelectionMode + " select, ")}selected: {string.Join(", ", Selected(c).Select(i => ItemText(c, i)))})",
                ListView => "",
                RefreshView r => r.IsRefreshing ? "(refreshing)" : "(pull to refresh)",
                ActivityIndicator a => a.IsRunning ? "(busy)" : null,
                Frame or Border when taps != "" => taps.Trim(),
                Page p => Quote(p.Title),
                _ => null,
            };
        }

        /// <summary>What the user reads on an item: the first text of its realised view.</summary>
        static string ItemText(CollectionView c, object item) =>
            collectionItems.TryGetValue(c, out var views) && item != null && views.TryGetValue(item, out var view) &&
            ((IVisualTreeElement)view).GetVisualTreeDescendants().OfType<Label>().FirstOrDefault(l => !string.IsNullOrEmpty(l.Text)) is Label label
                ? label.Text : item?.ToString();

        static IEnumerable<object> Selected(CollectionView c) =>
            c.SelectionMode == SelectionMode.Multiple ? c.SelectedItems ?? new List<object>() : c.SelectedItem == null ? Array.Empty<object>() : new[] { c.SelectedItem };

        static string Quote(string text) => text == null ? "" : "\"" + text.Replace("\r", "").Replace("\n", "\\n") + "\"";
        static string CollapseSpace(string text) => text == null ? null : string.Join(" ", text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
        static string Source(ImageSource source) => source switch
        {
            FileImageSource f => f.File,
            UriImageSource u => u.Uri?.ToString(),
            StreamImageSource => "(image)",
            _ => null,
        };
    }
}

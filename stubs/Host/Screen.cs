// Stands in for what the Android head draws: its renderers turn the current page into native views; here the
// page becomes text. It walks what a person sees and numbers what they can touch, for the host's commands.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace TorreLor.Host
{
    using View = Xamarin.Forms.View;   // TorreLor.View is a namespace of the app

    /// <summary>One numbered thing a person can touch. Kind tells which commands apply.</summary>
    public sealed class Target
    {
        public int Number;
        public string Kind;      // button, tap, span, entry, editor, search, picker, date, time, switch, checkbox, slider,
                                 // stepper, range, web, map, row, item, carousel, toolbar, action, back, tab, flyout, refresh
        public object Subject;   // the view, cell, item, menu item or page
        public object Owner;     // the list, label or container it belongs to
        public int Group = -1, Index = -1;
        public string Text;
    }

    /// <summary>Turns the visible pages into numbered text lines.</summary>
    public sealed class Screen
    {
        /// <summary>
        /// Only the first 100 rows or items of a list are realised and listed, and no command
        /// scrolls further, whereas a list on the phone can be scrolled to any of its rows.
        /// </summary>
        public const int MaxItems = 100;
        static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> realised = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();

        readonly StringBuilder text = new StringBuilder();
        bool inert;   // under a popup: shown, not touchable
        public List<Target> Targets { get; } = new List<Target>();
        public override string ToString() => text.ToString();

        /// <summary>The pages on screen, outermost first: the top modal page (else MainPage), then each container's current page.</summary>
        public static List<Page> VisibleChain(Application app)
        {
            var chain = new List<Page>();
            var page = app?.MainPage;
            if (page == null) return chain;
            var modals = page.Navigation.ModalStack;
            if (modals.Count > 0) page = modals[modals.Count - 1];
            while (page != null)
            {
                chain.Add(page);
                page = Inner(page);
            }
            return chain;
        }

        static Page Inner(Page page) => page switch
        {
            NavigationPage n => n.CurrentPage,
            FlyoutPage f => f.IsPresented ? f.Flyout : f.Detail,
            Shell s => s.CurrentPage,
            TabbedPage t => t.CurrentPage,
            CarouselPage c => c.CurrentPage,
            _ => null,
        };

        public static Screen Render(Application app, IReadOnlyList<Page> popups, IEnumerable<string> dialogs)
        {
            var s = new Screen();
            var chain = VisibleChain(app);
            popups ??= Array.Empty<Page>();
            s.inert = popups.Count > 0;
            if (chain.Count == 0) { s.Line("== (no page)"); }
            else
            {
                var leaf = chain[chain.Count - 1];
                s.Line($"== {leaf.GetType().Name} \"{leaf.Title}\"" + (leaf.IsBusy ? " (busy)" : ""));
                foreach (var page in chain)
                {
                    if (page is NavigationPage nav && nav.Navigation.NavigationStack.Count > 1 && NavigationPage.GetHasBackButton(nav.CurrentPage)
                        && NavigationPage.GetHasNavigationBar(nav.CurrentPage))
                        s.Add(new Target { Kind = "back", Subject = nav, Text = "[back]" });
                    if (page is FlyoutPage fp && !fp.IsPresented)
                        s.Add(new Target { Kind = "flyout", Subject = fp, Text = "[menu] " + fp.Flyout?.Title });
                    if (page is TabbedPage tp)
                        foreach (var child in tp.Children)
                            s.Add(new Target { Kind = "tab", Subject = child, Owner = tp, Text = $"[tab] {child.Title}{(child == tp.CurrentPage ? " (current)" : "")}" });
                }
                foreach (var page in chain.AsEnumerable().Reverse())
                    foreach (var item in page.ToolbarItems)
                        s.Add(new Target { Kind = "toolbar", Subject = item, Text = "[toolbar] " + MenuText(item) + (item.IsEnabled ? "" : " (disabled)") });
                var titleView = NavigationPage.GetTitleView(leaf);
                if (titleView != null) s.Walk(titleView, false);
                s.Walk(leaf, false);
            }
            for (var i = 0; i < popups.Count; i++)
            {
                s.inert = i < popups.Count - 1;
                s.Line($"== popup {popups[i].GetType().Name} \"{popups[i].Title}\"");
                s.Walk(popups[i], false);
            }
            foreach (var dialog in dialogs ?? Enumerable.Empty<string>()) s.Line(dialog);
            return s;
        }

        void Line(string line) => text.AppendLine(line);
        void Plain(string line) { if (!string.IsNullOrWhiteSpace(line)) text.AppendLine("    " + line); }

        void Add(Target t)
        {
            if (inert) { text.AppendLine("    " + t.Text); return; }
            t.Number = Targets.Count + 1;
            Targets.Add(t);
            text.AppendLine($"{t.Number,3} {t.Text}");
        }

        /// <summary>
        /// A view whose Opacity is 0 is treated as absent here and can't be touched. On Android, a
        /// view drawn with alpha 0 still receives touches.
        /// </summary>
        static bool Hidden(Element e) => e is VisualElement v && (!v.IsVisible || v.Opacity <= 0 || InClosedRow(v));

        /// <summary>A grid's child in a one-row place whose height is set to 0 takes no room: no one sees it.</summary>
        static bool InClosedRow(VisualElement v) =>
            v.Parent is Grid g && Grid.GetRowSpan(v) == 1 && Grid.GetRow(v) < g.RowDefinitions.Count
            && g.RowDefinitions[Grid.GetRow(v)].Height is var h && h.IsAbsolute && h.Value == 0;

        public static TapGestureRecognizer[] Taps(IGestureRecognizers e) =>
            e?.GestureRecognizers.OfType<TapGestureRecognizer>().ToArray() ?? Array.Empty<TapGestureRecognizer>();

        /// <summary>
        /// Walks one element. With onlyTouchable, plain text is left out (it was already summed up in a
        /// tappable container's line) and only what can be touched is listed.
        /// </summary>
        void Walk(Element e, bool onlyTouchable)
        {
            if (e == null || Hidden(e)) return;
            var taps = e is View v ? Taps(v) : Array.Empty<TapGestureRecognizer>();
            string disabled = e is VisualElement ve && !ve.IsEnabled ? " (disabled)" : "";
            switch (e)
            {
                case Label label:
                    var labelText = LabelText(label);
                    if (taps.Length > 0) Add(new Target { Kind = "tap", Subject = label, Text = "[tap] " + labelText + disabled });
                    else if (!onlyTouchable) Plain(labelText);
                    foreach (var span in label.FormattedText?.Spans ?? Enumerable.Empty<Span>())
                        if (Taps(span).Length > 0)
                            Add(new Target { Kind = "span", Subject = span, Owner = label, Text = "[link] " + span.Text });
                    return;
                case Button button:
                    Add(new Target { Kind = "button", Subject = button, Text = "[button] " + (string.IsNullOrEmpty(button.Text) ? ImageName(button.ImageSource) : OneLine(button.Text)) + disabled });
                    return;
                case ImageButton imageButton:
                    Add(new Target { Kind = "button", Subject = imageButton, Text = "[tap] " + ImageName(imageButton.Source, imageButton) + disabled });
                    return;
                case Entry entry:
                    Add(new Target { Kind = "entry", Subject = entry, Text = $"[entry] {Prefix(entry.Placeholder)}{(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text)}{disabled}" });
                    return;
                case Editor editor:
                    Add(new Target { Kind = "editor", Subject = editor, Text = $"[editor] {Prefix(editor.Placeholder)}{OneLine(editor.Text)}{disabled}" });
                    return;
                case SearchBar search:
                    Add(new Target { Kind = "search", Subject = search, Text = $"[search] {Prefix(search.Placeholder)}{search.Text}{disabled}" });
                    return;
                case Picker picker:
                    var count = picker.Items?.Count ?? 0;
                    Add(new Target { Kind = "picker", Subject = picker, Text = $"[picker] {Prefix(picker.Title)}{(picker.SelectedIndex >= 0 && picker.SelectedIndex < count ? picker.Items[picker.SelectedIndex] : "")} ({count} items){disabled}" });
                    return;
                case DatePicker date:
                    // The date is always printed as yyyy-MM-dd, and DatePicker.Format is ignored.
                    // On the phone, the picker shows the date in its Format, which defaults to
                    // "d".
                    Add(new Target { Kind = "date", Subject = date, Text = $"[date] {date.Date:yyyy-MM-dd}{disabled}" });
                    return;
                case TimePicker time:
                    // The time is always printed as hh:mm, and TimePicker.Format is ignored. On
                    // the phone, the picker shows the time in its Format, which defaults to "t".
                    Add(new Target { Kind = "time", Subject = time, Text = $"[time] {time.Time:hh\\:mm}{disabled}" });
                    return;
                case Switch sw:
                    Add(new Target { Kind = "switch", Subject = sw, Text = "[switch] " + (sw.IsToggled ? "on" : "off") + disabled });
                    return;
                case CheckBox check:
                    Add(new Target { Kind = "checkbox", Subject = check, Text = "[checkbox] " + (check.IsChecked ? "on" : "off") + disabled });
                    return;
                case Slider slider:
                    Add(new Target { Kind = "slider", Subject = slider, Text = $"[slider] {slider.Value} ({slider.Minimum}..{slider.Maximum}){disabled}" });
                    return;
                case Stepper stepper:
                    Add(new Target { Kind = "stepper", Subject = stepper, Text = $"[stepper] {stepper.Value} ({stepper.Minimum}..{stepper.Maximum}){disabled}" });
                    return;
                case WebView web:
                    Add(new Target { Kind = "web", Subject = web, Text = "[web] " + WebText(web.Source) });
                    return;
                case Xamarin.RangeSlider.Forms.RangeSlider range:
                    Add(new Target { Kind = "range", Subject = range, Text = $"[range] {range.LowerValue}..{range.UpperValue} ({range.MinimumValue}..{range.MaximumValue}){disabled}" });
                    return;
                case Xamarin.Forms.Maps.Map map:
                    var region = map.VisibleRegion;
                    Add(new Target { Kind = "map", Subject = map, Text = region == null ? "[map]" : FormattableString.Invariant($"[map] centre {region.Center.Latitude:0.#####},{region.Center.Longitude:0.#####}, {region.Radius.Meters:0} m round it") + AppWiring.MapText(map) });
                    return;
                case ActivityIndicator busy:
                    if (busy.IsRunning && !onlyTouchable) Plain("(busy)");
                    return;
                case ListView list:
                    WalkList(list, onlyTouchable);
                    return;
                case CarouselView carousel:
                    WalkCarousel(carousel, onlyTouchable);
                    return;
                case ItemsView items:
                    WalkItems(items, onlyTouchable);
                    return;
                case RefreshView refresh:
                    if (refresh.IsEnabled) Add(new Target { Kind = "refresh", Subject = refresh, Text = "[refresh] pull to refresh" + (refresh.IsRefreshing ? " (refreshing)" : "") });
                    break;
                case SwipeView swipe:
                    foreach (var item in new[] { swipe.LeftItems, swipe.RightItems, swipe.TopItems, swipe.BottomItems }.Where(i => i != null).SelectMany(i => i).OfType<MenuItem>())
                        Add(new Target { Kind = "action", Subject = item, Text = "[swipe] " + MenuText(item) });
                    break;
            }
            if (taps.Length > 0 && (e is Layout || e is ContentView) && !ShowsAnything(e))
                return;   // an empty container has no size on the phone: nothing to tap
            if (taps.Length > 0)
            {
                var summary = Summary(e);
                Add(new Target { Kind = "tap", Subject = e, Text = "[tap] " + (summary.Length > 0 ? summary : ImageName(SourceOf(e), e)) + disabled });
                onlyTouchable = true;
            }
            else if (!onlyTouchable && SourceOf(e) is ImageSource image && !image.IsEmpty)
                Plain("(image " + ImageName(image, e) + ")");
            foreach (var child in e.LogicalChildren.ToList()) Walk(child, onlyTouchable);
        }

        /// <summary>ListView rows, realised by the list itself through its ItemTemplate (cells carry BindingContext = item).</summary>
        void WalkList(ListView list, bool onlyTouchable)
        {
            var controller = (IListViewController)list;
            if (controller.RefreshAllowed)
                Add(new Target { Kind = "refresh", Subject = list, Text = "[refresh] pull to refresh" + (list.IsRefreshing ? " (refreshing)" : "") });
            Walk(controller.HeaderElement, onlyTouchable);
            var templated = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (list.IsGroupingEnabled)
            {
                var shown = 0;
                for (var g = 0; g < templated.Count && shown < MaxItems; g++)
                {
                    var group = templated.GetGroup(g);
                    var header = group.HeaderContent;
                    var headerText = header == null ? null : CellText(header);
                    if (!string.IsNullOrEmpty(headerText)) Plain("# " + headerText);
                    for (var i = 0; i < group.Count && shown < MaxItems; i++, shown++)
                        WalkCell(list, group[i], g, i);
                }
                if (shown >= MaxItems) Plain($"... (more than {MaxItems} rows)");
            }
            else
            {
                for (var i = 0; i < templated.Count && i < MaxItems; i++) WalkCell(list, templated[i], -1, i);
                if (templated.Count > MaxItems) Plain($"... ({templated.Count - MaxItems} more rows)");
            }
            Walk(controller.FooterElement, onlyTouchable);
        }

        void WalkCell(ListView list, Cell cell, int group, int index)
        {
            if (cell == null) return;
            var disabled = cell.IsEnabled ? "" : " (disabled)";
            switch (cell)
            {
                case SwitchCell sc:
                    Add(new Target { Kind = "switch", Subject = sc, Text = $"[switch] {Prefix(sc.Text)}{(sc.On ? "on" : "off")}{disabled}" });
                    break;
                case EntryCell ec:
                    Add(new Target { Kind = "entry", Subject = ec, Text = $"[entry] {Prefix((ec.Label + " " + ec.Placeholder).Trim())}{ec.Text}{disabled}" });
                    break;
                case ViewCell vc when Hidden(vc.View):
                    break;
                default:
                    Add(new Target { Kind = "row", Subject = cell, Owner = list, Group = group, Index = index, Text = "[row] " + CellText(cell) + disabled });
                    if (cell is ViewCell viewCell) Walk(viewCell.View, true);
                    break;
            }
            foreach (var action in cell.ContextActions)
                Add(new Target { Kind = "action", Subject = action, Text = "[action] " + MenuText(action) });
        }

        static string CellText(Cell cell) => cell switch
        {
            TextCell t => Join(new[] { t.Text, t.Detail }),
            ViewCell v => Summary(v.View),
            _ => cell.GetType().Name,
        };

        /// <summary>CollectionView items: each realised from its ItemTemplate (or a DataTemplateSelector's choice) with BindingContext = item.</summary>
        void WalkItems(ItemsView items, bool onlyTouchable)
        {
            var structured = items as StructuredItemsView;
            var source = items.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            var cache = realised.GetValue(items, _ => new Dictionary<object, View>());
            var used = new HashSet<object>();
            if (structured != null) WalkHeader(structured.Header, structured.HeaderTemplate, "header", items, onlyTouchable, cache, used);
            var selectable = items is SelectableItemsView sel && sel.SelectionMode != SelectionMode.None ? sel : null;
            var grouped = items is GroupableItemsView gv && gv.IsGrouped ? gv : null;
            var shown = 0;
            for (var g = 0; g < source.Count && shown < MaxItems; g++)
            {
                if (grouped != null)
                {
                    WalkHeader(source[g], grouped.GroupHeaderTemplate, "group", items, onlyTouchable, cache, used);
                    var members = (source[g] as IEnumerable)?.Cast<object>().ToList() ?? new List<object>();
                    for (var i = 0; i < members.Count && shown < MaxItems; i++, shown++)
                        WalkItem(items, members[i], selectable, g, i, onlyTouchable, cache, used);
                    WalkHeader(source[g], grouped.GroupFooterTemplate, "groupfooter", items, onlyTouchable, cache, used);
                }
                else { WalkItem(items, source[g], selectable, -1, g, onlyTouchable, cache, used); shown++; }
            }
            if (shown >= MaxItems && source.Count > MaxItems) Plain($"... (more than {MaxItems} items)");
            if (source.Count == 0) WalkHeader(items.EmptyView, items.EmptyViewTemplate, "empty", items, onlyTouchable, cache, used);
            if (structured != null) WalkHeader(structured.Footer, structured.FooterTemplate, "footer", items, onlyTouchable, cache, used);
            foreach (var stale in cache.Keys.Where(k => !used.Contains(k)).ToList())
            {
                items.RemoveLogicalChild(cache[stale]);
                cache.Remove(stale);
            }
        }

        void WalkCarousel(CarouselView carousel, bool onlyTouchable)
        {
            var source = carousel.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            var cache = realised.GetValue(carousel, _ => new Dictionary<object, View>());
            var used = new HashSet<object>();
            if (source.Count == 0) { WalkHeader(carousel.EmptyView, carousel.EmptyViewTemplate, "empty", carousel, onlyTouchable, cache, used); return; }
            var position = Math.Max(0, Math.Min(carousel.Position, source.Count - 1));
            Add(new Target { Kind = "carousel", Subject = carousel, Text = $"[carousel] {position + 1}/{source.Count}" });
            WalkItem(carousel, source[position], null, -1, position, onlyTouchable, cache, used);
        }

        /// <summary>A header, footer, group header or empty view: a template (bound to the value), a View, or text.</summary>
        void WalkHeader(object value, DataTemplate template, string role, ItemsView items, bool onlyTouchable,
            Dictionary<object, View> cache, HashSet<object> used)
        {
            if (template != null)
            {
                var key = new Key(value ?? role, role);
                used.Add(key);
                Walk(Realise(items, key, value, template, cache), onlyTouchable);
            }
            else if (value is View view)
            {
                if (view.Parent == null) items.AddLogicalChild(view);
                Walk(view, onlyTouchable);
            }
            else if (value != null && !onlyTouchable) Plain(value.ToString());
        }

        /// <summary>Realised views are kept per list, keyed by the item itself (by reference) and its role.</summary>
        sealed class Key
        {
            readonly object data; readonly string role;
            public Key(object data, string role) { this.data = data; this.role = role; }
            public override bool Equals(object o) => o is Key k && ReferenceEquals(k.data, data) && k.role == role;
            public override int GetHashCode() => RuntimeHelpers.GetHashCode(data) ^ role.GetHashCode();
        }

        void WalkItem(ItemsView items, object item, SelectableItemsView selectable, int group, int index, bool onlyTouchable,
            Dictionary<object, View> cache, HashSet<object> used)
        {
            var key = new Key(item, "item");
            used.Add(key);
            View view = items.ItemTemplate == null ? null : Realise(items, key, item, items.ItemTemplate, cache);
            if (view != null && Hidden(view)) return;
            if (selectable != null)
            {
                var selected = selectable.SelectionMode == SelectionMode.Single ? Equals(selectable.SelectedItem, item)
                    : selectable.SelectedItems?.Contains(item) == true;
                Add(new Target { Kind = "item", Subject = item, Owner = selectable, Group = group, Index = index,
                    Text = "[item] " + (view != null ? Summary(view) : item?.ToString()) + (selected ? " (selected)" : "") });
                if (view != null) Walk(view, true);
            }
            else if (view != null) Walk(view, onlyTouchable);
            else if (!onlyTouchable) Plain(item?.ToString());
        }

        static View Realise(ItemsView items, object key, object data, DataTemplate template, Dictionary<object, View> cache)
        {
            var chosen = template is DataTemplateSelector selector ? selector.SelectTemplate(data, items) : template;
            if (cache.TryGetValue(key, out var view) && view.GetValue(TemplateUsed) == chosen) return view;
            if (view != null) items.RemoveLogicalChild(view);
            view = Create(chosen, data, items) as View;
            if (view == null) { cache.Remove(key); return null; }
            view.SetValue(TemplateUsed, chosen);
            items.AddLogicalChild(view);
            cache[key] = view;
            return view;
        }

        static readonly BindableProperty TemplateUsed = BindableProperty.CreateAttached("TemplateUsed", typeof(DataTemplate), typeof(Screen), null);

        static object Create(DataTemplate template, object data, BindableObject container)
        {
            if (template is DataTemplateSelector selector) template = selector.SelectTemplate(data, container);
            var content = template?.CreateContent();
            if (content is ViewCell cell) content = cell.View;
            if (content is BindableObject b && data != null) b.BindingContext = data;
            return content;
        }

        static bool ShowsAnything(Element e) =>
            !Hidden(e) && (!(e is Layout || e is ContentView || e is ScrollView) || e is VisualElement v && (v.HeightRequest > 0 || v.BackgroundColor != Color.Default && v.BackgroundColor.A > 0)
                || e.LogicalChildren.Any(ShowsAnything));

        /// <summary>The visible text inside an element, joined with " | ".</summary>
        public static string Summary(Element e)
        {
            var parts = new List<string>();
            void Collect(Element x)
            {
                if (x == null || Hidden(x)) return;
                switch (x)
                {
                    case Label l: parts.Add(LabelText(l)); return;
                    case Button b: parts.Add(b.Text); return;
                    case Entry en: parts.Add(en.Text ?? en.Placeholder); return;
                    case ListView _: case ItemsView _: return;
                    case View image when SourceOf(image) is ImageSource source && !source.IsEmpty: parts.Add($"({ImageName(source, image)})"); return;
                }
                foreach (var c in x.LogicalChildren) Collect(c);
            }
            Collect(e);
            return Join(parts);
        }

        static string Join(IEnumerable<string> parts) => string.Join(" | ", parts.Where(p => !string.IsNullOrWhiteSpace(p)).Select(OneLine));

        public static string LabelText(Label label)
        {
            var text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
            // HTML labels only lose their tags, so entities such as &amp; stay as written. The
            // Android label renders the HTML, and entities are decoded.
            if (label.TextType == TextType.Html && text != null) text = Regex.Replace(text, "<[^>]+>", " ");
            return OneLine(text);
        }

        static string Prefix(string label) => string.IsNullOrWhiteSpace(label) ? "" : OneLine(label) + ": ";

        static string OneLine(string s) => s == null ? "" : Regex.Replace(s.Trim(), @"\s*\r?\n\s*", " / ");

        static string MenuText(MenuItem item) => !string.IsNullOrEmpty(item.Text) ? item.Text : ImageName(item.IconImageSource);

        static ImageSource SourceOf(Element e) =>
            e is Image i ? i.Source : e?.GetType().GetProperty("Source")?.GetValue(e) as ImageSource;

        public static string ImageName(ImageSource source, Element owner = null)
        {
            var name = source switch
            {
                FileImageSource f => f.File,
                UriImageSource u => u.Uri?.ToString(),
                FontImageSource font => "glyph " + font.Glyph,
                StreamImageSource _ => "image stream",
                _ => null,
            };
            if (string.IsNullOrEmpty(name) && owner is VisualElement v)
                name = v.AutomationId ?? v.StyleId ?? v.ClassId;
            return string.IsNullOrEmpty(name) ? owner?.GetType().Name ?? "image" : name;
        }

        static string WebText(WebViewSource source) => source switch
        {
            UrlWebViewSource u => u.Url,
            HtmlWebViewSource h => $"html ({h.Html?.Length ?? 0} chars)",
            _ => "(empty)",
        };

        /// <summary>Every map on the visible pages (for the platform's loading of them).</summary>
        public static IEnumerable<Xamarin.Forms.Maps.Map> Maps(Element e)
        {
            if (e == null || Hidden(e)) yield break;
            if (e is Xamarin.Forms.Maps.Map m) { yield return m; yield break; }
            foreach (var c in e.LogicalChildren.ToList())
                foreach (var x in Maps(c)) yield return x;
        }

        /// <summary>Every WebView on the visible pages (for the platform's loading of their sources).</summary>
        public static IEnumerable<WebView> WebViews(Element e)
        {
            if (e == null || Hidden(e)) yield break;
            if (e is WebView w) { yield return w; yield break; }
            foreach (var c in e.LogicalChildren.ToList())
                foreach (var x in WebViews(c)) yield return x;
        }
    }
}

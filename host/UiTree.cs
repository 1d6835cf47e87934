// Console stand-in for the Xamarin.Forms phone head: what a phone's renderers would put on the
// screen. It walks the visible elements of a page (list items realised from their templates, as a
// CollectionView's renderer does), names them, finds them by name and says what a tap would do.
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Plugin.InputKit.Shared.Controls;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Brarinex.Host
{
    /// <summary>What tapping or long-pressing an element runs, found from the element up its parents.</summary>
    public sealed class UiAction
    {
        public UiAction(Element owner, string kind, string name, Action run)
        {
            Owner = owner;
            Kind = kind;
            Name = name;
            Run = run;
        }

        /// <summary>The element that carries the action (the tapped element or an ancestor).</summary>
        public Element Owner { get; }

        /// <summary>"button", "gesture", "touch", "long press", "select item", "tab", "check".</summary>
        public string Kind { get; }

        /// <summary>The bound command's path or the handler, to name areas that show no text.</summary>
        public string Name { get; }

        public Action Run { get; }
    }

    /// <summary>The visible element tree of a page, as a phone would show it. Use on the main thread.</summary>
    public static class UiTree
    {
        static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> Realised =
            new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();

        static readonly MethodInfo NameOfMethod =
            typeof(NameScope).GetMethod("NameOf", BindingFlags.Instance | BindingFlags.NonPublic);

        static readonly MethodInfo GetContextMethod =
            typeof(BindableObject).GetMethod("GetContext", BindingFlags.Instance | BindingFlags.NonPublic);

        // ---- structure ----

        /// <summary>The visible children of an element, list items realised from their templates.</summary>
        public static IEnumerable<VisualElement> Children(Element element)
        {
            switch (element)
            {
                case ItemsView list:
                    foreach (var (_, view) in Items(list)) yield return view;
                    yield break;
                case ListView listView:
                    foreach (var (_, view) in Items(listView)) yield return view;
                    yield break;
                case Page page:
                    if (page.Parent is NavigationPage && NavigationPage.GetHasNavigationBar(page)
                        && NavigationPage.GetTitleView(page) is View titleView && titleView.IsVisible)
                        yield return titleView;
                    break;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                if (child is VisualElement visual && visual.IsVisible && !(element is Page p && child == NavigationPage.GetTitleView(p)))
                    yield return visual;
        }

        /// <summary>The items of a CollectionView (or ListView) with the view realised for each, in order.</summary>
        public static IReadOnlyList<(object Item, View View)> Items(Element list)
        {
            var result = new List<(object, View)>();
            if (list is ListView listView)
            {
                var cells = ((ITemplatedItemsView<Cell>)listView).TemplatedItems;
                for (int i = 0; i < cells.Count; i++)
                {
                    var cell = cells[i];
                    View view = cell is ViewCell viewCell ? viewCell.View
                        : new Label { Text = (cell as TextCell)?.Text ?? cell.BindingContext?.ToString(), BindingContext = cell.BindingContext };
                    result.Add((cell.BindingContext, view));
                }
                return result;
            }
            var itemsView = (ItemsView)list;
            var cache = Realised.GetOrCreateValue(itemsView);
            var seen = new HashSet<object>(ReferenceEqualityComparer.Instance);
            if (itemsView.ItemsSource != null)
            {
                foreach (var item in itemsView.ItemsSource)
                {
                    var key = item ?? "(null)";
                    seen.Add(key);
                    if (!cache.TryGetValue(key, out var view))
                    {
                        var template = itemsView.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, itemsView) : itemsView.ItemTemplate;
                        view = template?.CreateContent() as View ?? new Label { Text = item?.ToString() };
                        view.BindingContext = item;
                        itemsView.AddLogicalChild(view);
                        cache[key] = view;
                    }
                    result.Add((item, view));
                }
            }
            foreach (var stale in cache.Keys.Where(k => !seen.Contains(k)).ToList())
            {
                itemsView.RemoveLogicalChild(cache[stale]);
                cache.Remove(stale);
            }
            return result;
        }

        /// <summary>Whether the element and all its parents are visible (a tab view hides the tabs not selected).</summary>
        public static bool IsShown(Element element)
        {
            for (var e = element; e != null; e = e.Parent)
                if (e is VisualElement v && !v.IsVisible) return false;
            return true;
        }

        /// <summary>Every visible element under root (root included), depth first, in screen order.</summary>
        public static IEnumerable<VisualElement> Descendants(VisualElement root)
        {
            yield return root;
            foreach (var child in Children(root))
                foreach (var d in Descendants(child))
                    yield return d;
        }

        // ---- names ----

        /// <summary>The element's x:Name, from the nearest name scope up its parents (the page's, or the item template's).</summary>
        public static string XName(Element element)
        {
            for (Element e = element; e != null; e = e.Parent)
            {
                if (NameScope.GetNameScope(e) is NameScope scope)
                {
                    var name = (string)NameOfMethod.Invoke(scope, new object[] { element });
                    if (name != null) return name;
                }
            }
            return null;
        }

        /// <summary>x:Name, else StyleId (code-built pages).</summary>
        public static string Name(Element element)
        {
            var name = XName(element);
            if (!string.IsNullOrEmpty(name)) return name;
            return string.IsNullOrEmpty(element.StyleId) ? null : element.StyleId;
        }

        /// <summary>The text a user reads on the element (label, button, radio button, tab), or null.</summary>
        public static string Text(Element element) => element switch
        {
            Label l when l.FormattedText != null => string.Join(" ", l.FormattedText.Spans.Select(s => s.Text?.Trim()).Where(t => !string.IsNullOrEmpty(t))),
            Label l when l.TextType == TextType.Html && l.Text != null => HtmlText(l.Text),
            Label l => l.Text,
            Button b => b.Text,
            RadioButton r => r.Content as string ?? (r.Content as Label)?.Text,
            TabViewItem t => t.Text,
            _ => null,
        };

        /// <summary>What an HTML label shows: the text without its tags, a line break for br and p.</summary>
        static string HtmlText(string html)
        {
            var text = Regex.Replace(html, @"<br\s*/?>|</p>|</div>|</li>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<[^>]*>", "");
            return WebUtility.HtmlDecode(text).Trim();
        }

        /// <summary>One screen line: line breaks in a text show as ⏎.</summary>
        static string OneLine(string text) => text?.Replace("\r\n", "\n").Trim().Replace("\n", " ⏎ ");

        /// <summary>An image's file or address, for images that show no text.</summary>
        public static string ImageName(Element element)
        {
            var source = element switch
            {
                Image i => i.Source,
                ImageButton b => b.Source,
                _ => null,
            };
            return source switch
            {
                FileImageSource f => f.File,
                UriImageSource u => u.Uri?.ToString(),
                FontImageSource f => f.Glyph,
                _ => null,
            };
        }

        /// <summary>The path of the binding on a property ("LoginCommand"), or null when it is not bound.</summary>
        public static string BindingPath(BindableObject bindable, BindableProperty property)
        {
            var context = GetContextMethod.Invoke(bindable, new object[] { property });
            var binding = context?.GetType().GetField("Binding", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(context);
            if (binding is Binding plain) return plain.Path;
            if (binding is not TypedBindingBase typed) return null;
            // A binding XamlC compiled (x:DataType): its path's parts are the property names it listens to.
            var handlers = typed.GetType().GetField("_handlers", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(typed) as Array;
            var names = handlers?.Cast<object>().Select(h => h?.GetType().GetProperty("PropertyName")?.GetValue(h) as string).Where(n => !string.IsNullOrEmpty(n)).ToList();
            return names == null || names.Count == 0 ? "." : string.Join(".", names);
        }

        static bool IsBound(BindableObject bindable, BindableProperty property) => BindingPath(bindable, property) != null;

        /// <summary>Whether the element matches a name: x:Name, StyleId, text, image file (with or without extension) or command path.</summary>
        public static bool Matches(Element element, string name, int pass)
        {
            switch (pass)
            {
                case 0: return XName(element) == name;
                case 1: return element.StyleId == name;
                case 2: return Text(element)?.Trim() == name;
                case 3:
                    var image = ImageName(element);
                    return image != null && (image == name || Path.GetFileNameWithoutExtension(image) == name);
                case 4:
                    var action = TapAction(element);
                    return action != null && action.Owner == element && action.Name == name;
                case 5: return element.GetType().Name == name;
                case 6: return Text(element) is string t && t.Length > 0 && t.Contains(name);
                default: return false;
            }
        }

        public const int MatchPasses = 7;

        /// <summary>
        /// Finds a visible element under root by name ("NAME" or "NAME#k" for the k-th match): x:Name first,
        /// then StyleId, the element's text, an image's file, a tap command's path, the control's type name
        /// (Entry, CheckBox, DatePicker ...), and last a text that contains NAME. Null when none matches.
        /// </summary>
        public static VisualElement Find(VisualElement root, string name)
        {
            int nth = 1;
            var hash = name.LastIndexOf('#');
            if (hash > 0 && int.TryParse(name.Substring(hash + 1), out var k) && k >= 1)
            {
                nth = k;
                name = name.Substring(0, hash);
            }
            var all = Descendants(root).ToList();
            // A tab view's headers show even for the tabs that are not selected.
            all.AddRange(all.OfType<TabView>().SelectMany(t => t.TabItems).Where(t => !all.Contains(t)).ToList());
            for (int pass = 0; pass < MatchPasses; pass++)
            {
                var matches = all.Where(e => Matches(e, name, pass)).ToList();
                if (matches.Count >= nth) return matches[nth - 1];
            }
            return null;
        }

        /// <summary>The handle the screen prints for an unnamed input: its type name, with #k when it is not the first.</summary>
        public static string Handle(VisualElement root, VisualElement element)
        {
            var name = Name(element);
            if (name != null) return name;
            var sameType = Descendants(root).Where(e => e.GetType() == element.GetType()).ToList();
            var index = sameType.IndexOf(element) + 1;
            return index <= 1 ? element.GetType().Name : element.GetType().Name + "#" + index;
        }

        // ---- actions ----

        static bool IsEnabledUp(Element element)
        {
            for (var e = element; e != null; e = e.Parent)
                if (e is VisualElement v && !v.IsEnabled) return false;
            return true;
        }

        /// <summary>The element's own tap action, or null.</summary>
        public static UiAction OwnTapAction(Element element)
        {
            switch (element)
            {
                case Button button:
                    return new UiAction(button, "button", BindingPath(button, Button.CommandProperty), button.SendClicked);
                case ImageButton imageButton:
                    return new UiAction(imageButton, "button", BindingPath(imageButton, ImageButton.CommandProperty), imageButton.SendClicked);
                case CheckBox checkBox:
                    return new UiAction(checkBox, "check", null, () => SetFromUser(checkBox, CheckBox.IsCheckedProperty, !checkBox.IsChecked));
                case RadioButton radio:
                    return new UiAction(radio, "check", null, () => SetFromUser(radio, RadioButton.IsCheckedProperty, true));
                case Switch toggle:
                    return new UiAction(toggle, "check", null, () => SetFromUser(toggle, Switch.IsToggledProperty, !toggle.IsToggled));
                case TabViewItem tab when tab.Parent is TabView tabView:
                    return new UiAction(tab, "tab", null, () => SetFromUser(tabView, TabView.SelectedIndexProperty, tabView.TabItems.IndexOf(tab)));
            }
            if (element is View view)
            {
                var taps = view.GestureRecognizers.OfType<TapGestureRecognizer>().Where(t => t.NumberOfTapsRequired <= 1).ToList();
                if (taps.Count > 0)
                {
                    var path = BindingPath(taps[0], TapGestureRecognizer.CommandProperty);
                    return new UiAction(view, "gesture", path, () => { foreach (var tap in taps) tap.SendTapped(view); });
                }
            }
            if (element is BindableObject bindable && TouchEffect.GetIsAvailable(bindable) && TouchEffect.GetCommand(bindable) is ICommand command)
            {
                var parameter = TouchEffect.GetCommandParameter(bindable);
                return new UiAction(element, "touch", BindingPath(bindable, TouchEffect.CommandProperty),
                    () => { if (command.CanExecute(parameter)) command.Execute(parameter); });
            }
            return null;
        }

        /// <summary>
        /// What a tap on the element runs: its own action or the nearest ancestor's; inside a list item
        /// with nothing to run, selecting the item. Null when the tap does nothing (or it is disabled).
        /// </summary>
        public static UiAction TapAction(Element element)
        {
            if (!IsEnabledUp(element)) return null;
            for (var e = element; e != null && e is not Page; e = e.Parent)
            {
                var own = OwnTapAction(e);
                if (own != null) return own;
                if (e.Parent is ItemsView itemsView && e is View itemView)
                    return SelectAction(itemsView, itemView.BindingContext);
                if (e is Cell cell && e.Parent is ListView listView)
                    return new UiAction(listView, "select item", null, () =>
                    {
                        var cells = ((ITemplatedItemsView<Cell>)listView).TemplatedItems;
                        for (int i = 0; i < cells.Count; i++)
                            if (cells[i] == cell) listView.NotifyRowTapped(i, cell);
                    });
            }
            return null;
        }

        /// <summary>What a long press on the element runs (TouchEffect.LongPressCommand up its parents), or null.</summary>
        public static UiAction HoldAction(Element element)
        {
            if (!IsEnabledUp(element)) return null;
            for (var e = element; e != null && e is not Page; e = e.Parent)
            {
                if (TouchEffect.GetIsAvailable(e) && TouchEffect.GetLongPressCommand(e) is ICommand command)
                {
                    var parameter = TouchEffect.GetLongPressCommandParameter(e);
                    return new UiAction(e, "long press", BindingPath(e, TouchEffect.LongPressCommandProperty),
                        () => { if (command.CanExecute(parameter)) command.Execute(parameter); });
                }
            }
            return null;
        }

        /// <summary>Selecting an item as a tap on it does (null when the list does not select).</summary>
        public static UiAction SelectAction(ItemsView list, object item)
        {
            if (list is not SelectableItemsView selectable || selectable.SelectionMode == SelectionMode.None) return null;
            return new UiAction(list, "select item", BindingPath(list, SelectableItemsView.SelectedItemProperty), () =>
            {
                if (selectable.SelectionMode == SelectionMode.Single)
                {
                    selectable.SelectedItem = item;
                }
                else if (selectable.SelectedItems.Contains(item))
                {
                    selectable.SelectedItems.Remove(item);
                }
                else
                {
                    selectable.SelectedItems.Add(item);
                }
            });
        }

        /// <summary>Sets a property as a renderer does when the user changes it (two-way bindings carry it back).</summary>
        public static void SetFromUser(BindableObject bindable, BindableProperty property, object value) =>
            ((IElementController)bindable).SetValueFromRenderer(property, value);

        // ---- screen ----

        /// <summary>Prints the visible content under root, one line per thing a user sees or uses.</summary>
        public static void Print(VisualElement root, List<string> lines, string indent)
        {
            foreach (var child in Children(root))
                PrintElement(root, child, lines, indent);
        }

        static void PrintElement(VisualElement root, VisualElement element, List<string> lines, string indent)
        {
            string Describe(string what) => what + Markers(element) + Colors(element);
            string name = Name(element);
            string named = name != null ? " " + name : "";

            switch (element)
            {
                case ItemsView or ListView:
                    var items = Items(element);
                    var listName = Handle(root, element);
                    var selected = (element as SelectableItemsView)?.SelectedItem ?? (element as ListView)?.SelectedItem;
                    lines.Add(indent + $"list {listName} ({items.Count} item{(items.Count == 1 ? "" : "s")})" + Colors(element));
                    if (items.Count == 0 && element is ItemsView { EmptyView: { } empty })
                    {
                        if (empty is VisualElement emptyView) { lines.Add(indent + "  (empty)"); PrintElement(root, emptyView, lines, indent + "    "); }
                        else lines.Add(indent + "  (empty) " + empty);
                    }
                    for (int i = 0; i < items.Count; i++)
                    {
                        var itemLines = new List<string>();
                        PrintElement(items[i].View, items[i].View, itemLines, "");
                        var mark = (selected != null && ReferenceEquals(selected, items[i].Item) ? "*" : "")
                            + (HoldAction(items[i].View)?.Owner == items[i].View ? " (hold)" : "");
                        lines.Add(indent + $"  [{i}]{mark} " + string.Join(" | ", itemLines.Select(l => l.Trim())));
                    }
                    return;
                case TabView tabView:
                    var tabs = tabView.TabItems.Select((t, i) => i == tabView.SelectedIndex ? "[*" + t.Text + "*]" : "[" + t.Text + "]");
                    lines.Add(indent + "tabs " + Handle(root, element) + ": " + string.Join(" ", tabs));
                    break; // the selected tab's content follows (the others are not visible)
                case SelectionView selection:
                    var options = selection.Children.OfType<Button>().Select(b => b is Plugin.InputKit.Shared.Abstraction.ISelection { IsSelected: true } ? "[*" + b.Text + "*]" : "[" + b.Text + "]");
                    lines.Add(indent + "selection " + Handle(root, element) + ": " + string.Join(" ", options));
                    return;
                case Label label:
                    var text = OneLine(Text(label));
                    if (!string.IsNullOrWhiteSpace(text)) lines.Add(indent + Describe((name != null ? "label" + named + ": " : "") + "\"" + text + "\""));
                    return;
                case Button button:
                    lines.Add(indent + Describe("button" + named + " \"" + button.Text + "\"" + (button.IsEnabled ? "" : " (disabled)")));
                    return;
                case Entry entry:
                    var shown = string.IsNullOrEmpty(entry.Text) ? "(" + entry.Placeholder + ")" : "\"" + (entry.IsPassword ? new string('*', entry.Text.Length) : entry.Text) + "\"";
                    lines.Add(indent + Describe("entry " + Handle(root, element) + ": " + shown + (entry.IsEnabled && !entry.IsReadOnly ? "" : " (read-only)")));
                    return;
                case Editor editor:
                    lines.Add(indent + Describe("editor " + Handle(root, element) + ": " + (string.IsNullOrEmpty(editor.Text) ? "(" + editor.Placeholder + ")" : "\"" + OneLine(editor.Text) + "\"")));
                    return;
                case SearchBar search:
                    lines.Add(indent + Describe("search " + Handle(root, element) + ": " + (string.IsNullOrEmpty(search.Text) ? "(" + search.Placeholder + ")" : "\"" + search.Text + "\"")));
                    return;
                case CheckBox checkBox:
                    lines.Add(indent + Describe("checkbox " + Handle(root, element) + " [" + (checkBox.IsChecked ? "x" : " ") + "]"));
                    return;
                case RadioButton radio:
                    lines.Add(indent + Describe("radio " + Handle(root, element) + " (" + (radio.IsChecked ? "*" : " ") + ") " + Text(radio)));
                    return;
                case Switch toggle:
                    lines.Add(indent + Describe("switch " + Handle(root, element) + " [" + (toggle.IsToggled ? "on" : "off") + "]"));
                    return;
                case Picker picker:
                    var entries = picker.Items.Select((t, i) => i == picker.SelectedIndex ? "*" + OneLine(t) + "*" : OneLine(t));
                    lines.Add(indent + Describe("picker " + Handle(root, element) + (string.IsNullOrEmpty(picker.Title) ? "" : " \"" + picker.Title + "\"") + ": " + string.Join(" | ", entries)));
                    return;
                case DatePicker date:
                    lines.Add(indent + Describe("date " + Handle(root, element) + ": " + date.Date.ToString("yyyy/MM/dd")));
                    return;
                case TimePicker time:
                    lines.Add(indent + Describe("time " + Handle(root, element) + ": " + time.Time));
                    return;
                case ActivityIndicator busy:
                    if (busy.IsRunning) lines.Add(indent + "(busy)");
                    return;
                case Image or ImageButton:
                    if (name != null || TapAction(element) != null || HoldAction(element) != null)
                        lines.Add(indent + Describe("image " + (name ?? ImageName(element))));
                    return;
            }

            // A container: its content, or, when it shows nothing but can be tapped, an area named by its command.
            var before = lines.Count;
            foreach (var child in Children(element))
                PrintElement(root, child, lines, indent);
            if (lines.Count == before && OwnTapAction(element) is UiAction action)
                lines.Add(indent + Describe("area " + (name ?? action.Name ?? element.GetType().Name)));
        }

        static string Markers(VisualElement element)
        {
            var tap = element is Entry or Editor or SearchBar or Picker or DatePicker or TimePicker or CheckBox or RadioButton or Switch or Button
                ? null : TapAction(element);
            var marks = new List<string>();
            if (tap != null) marks.Add(tap.Kind == "select item" ? "select" : "tap");
            var hold = HoldAction(element);
            if (hold != null && hold.Owner.Parent is not ItemsView) marks.Add("hold"); // an item's own long press shows once, at the item
            return marks.Count == 0 ? "" : " (" + string.Join(",", marks) + ")";
        }

        /// <summary>Colours set by bindings (they carry state: a cart mark, a favourite star, an order status), on the element or the containers it sits in up to the one that takes its tap.</summary>
        static string Colors(VisualElement element)
        {
            var found = new List<string>();
            var tapOwner = TapAction(element)?.Owner;
            for (Element e = element; e is VisualElement v && e is not Page; e = e.Parent)
            {
                if (e != element && IsPrintable(e)) break;
                if (IsBound(v, VisualElement.BackgroundColorProperty)) found.Add("bg " + v.BackgroundColor.ToHex());
                if (v is Label l && IsBound(l, Label.TextColorProperty)) found.Add("text " + l.TextColor.ToHex());
                if (v is BoxView b && IsBound(b, BoxView.ColorProperty)) found.Add("color " + b.Color.ToHex());
                if (e == tapOwner || e.Parent is ItemsView) break;
            }
            return found.Count == 0 ? "" : " {" + string.Join(", ", found.Distinct()) + "}";
        }

        static bool IsPrintable(Element e) =>
            e is Label or Button or Entry or Editor or SearchBar or CheckBox or RadioButton or Switch or Picker or DatePicker or TimePicker or Image or ImageButton or ItemsView or ListView or TabView or SelectionView;
    }
}

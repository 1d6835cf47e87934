// Console stand-in for the Xamarin.Forms phone head: starts the real App on the console platform,
// does what the head does around it (Appearing / Disappearing, popups over the page, alerts and
// action sheets), and acts as the user through typed commands, answering with the screen as text.
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Plugin.InputKit.Shared.Controls;

namespace Brarinex.Host
{
    /// <summary>A DisplayAlert or DisplayActionSheet waiting for the user's answer.</summary>
    public sealed class Dialog
    {
        internal AlertArguments Alert;
        internal ActionSheetArguments Sheet;

        public bool IsActionSheet => Sheet != null;
        public string Title => Alert?.Title ?? Sheet?.Title;
        public string Message => Alert?.Message;
        /// <summary>The alert's accept button (null for a one-button alert and for action sheets).</summary>
        public string Accept => Alert?.Accept;
        public string Cancel => Alert?.Cancel ?? Sheet?.Cancel;
        public string Destruction => Sheet?.Destruction;
        /// <summary>What `answer N` chooses from, N from 1: an alert's accept and cancel; a sheet's buttons, then its destruction.</summary>
        public IReadOnlyList<string> Choices =>
            Alert != null ? new[] { Alert.Accept, Alert.Cancel }.Where(b => b != null).ToList()
            : Sheet.Buttons.Concat(new[] { Sheet.Destruction }).Where(b => b != null).ToList();

        public override string ToString()
        {
            var choices = string.Join("  ", Choices.Select((c, i) => $"[{i + 1}] {c}"));
            return IsActionSheet
                ? $"** action sheet \"{Title}\": {choices}" + (Cancel != null ? $"  (cancel: {Cancel})" : "")
                : $"** alert \"{Title}\": {Message}  ({(Accept != null ? "ok: " + Accept + ", cancel: " + Cancel : "ok: " + Cancel)})";
        }
    }

    /// <summary>Thrown by <see cref="Driver.Execute"/> in <see cref="Driver.Strict"/> mode when a command cannot be done.</summary>
    public sealed class CommandException : Exception
    {
        public CommandException(string message) : base(message) { }
    }

    /// <summary>
    /// Runs the app as a phone head would and acts as its user. <see cref="Start()"/> creates the App;
    /// <see cref="Execute"/> runs one typed command, lets the app settle and returns the screen.
    /// </summary>
    public sealed class Driver : IDisposable
    {
        public const string Help =
            "commands: type NAME TEXT | tap NAME | tap LIST INDEX [NAME] | tap outside | hold NAME | check NAME | pick NAME INDEX |\n" +
            "          enter NAME | scroll LIST | back | ok | cancel | answer N | show | quit\n" +
            "NAME: x:Name, StyleId, text, image file, command path or type name (Entry, DatePicker), NAME#k for the k-th; LIST INDEX NAME: inside item INDEX";

        readonly object gate = new object();
        readonly List<Dialog> dialogs = new List<Dialog>();
        readonly List<Exception> errors = new List<Exception>();
        int errorsShown;
        List<Page> shownPages = new List<Page>();
        bool started;

        public Driver()
        {
            Platform = ConsolePlatform.Init();
        }

        public ConsolePlatform Platform { get; }

        /// <summary>The running application.</summary>
        public Application App { get; private set; }

        /// <summary>How long the app must stay quiet (nothing queued, no HTTP) to count as settled.</summary>
        public TimeSpan Quiet { get; set; } = TimeSpan.FromMilliseconds(300);

        /// <summary>The longest a command waits for the app to settle.</summary>
        public TimeSpan Cap { get; set; } = TimeSpan.FromSeconds(15);

        /// <summary>When true, Execute throws <see cref="CommandException"/> for a command it cannot do, instead of printing why.</summary>
        public bool Strict { get; set; }

        /// <summary>The dialog on top (the one `ok` answers), or null.</summary>
        public Dialog PendingDialog { get { lock (gate) return dialogs.LastOrDefault(); } }

        public IReadOnlyList<Dialog> Dialogs { get { lock (gate) return dialogs.ToList(); } }

        /// <summary>Exceptions that escaped the app's code on the main thread (a phone would crash on them).</summary>
        public IReadOnlyList<Exception> Errors { get { lock (gate) return errors.ToList(); } }

        /// <summary>The page on screen under any popups: the NavigationPage's current page or the top modal.</summary>
        public Page CurrentPage => OnMain(() => VisibleChain().LastOrDefault());

        /// <summary>The popup on top, or null.</summary>
        public PopupPage TopPopup => OnMain(() => PopupNavigation.Instance.PopupStack.LastOrDefault());

        /// <summary>What the user sees and touches: the top popup, else the current page.</summary>
        public Page TopPage => OnMain(() => (Page)PopupNavigation.Instance.PopupStack.LastOrDefault() ?? VisibleChain().LastOrDefault());

        /// <summary>Runs code on the main thread (where the app's pages and view models live) and returns its value.</summary>
        public T OnMain<T>(Func<T> work) => Platform.Invoke(work);

        public void OnMain(Action work) => Platform.Invoke(work);

        /// <summary>Starts async work on the main thread, waits for it (at most <see cref="Cap"/>) and for the app to settle.</summary>
        public void Await(Func<Task> work) => Await(async () => { await work(); return true; });

        /// <summary>Starts async work on the main thread, waits for its result (at most <see cref="Cap"/>) and for the app to settle.</summary>
        public T Await<T>(Func<Task<T>> work)
        {
            var task = OnMain(work);
            if (!((IAsyncResult)task).AsyncWaitHandle.WaitOne(Cap))
                throw new TimeoutException("still running after " + Cap.TotalSeconds + " s" + (PendingDialog != null ? "; waiting for: " + PendingDialog : ""));
            var result = task.GetAwaiter().GetResult();
            Settle();
            return result;
        }

        /// <summary>The visible element that NAME names on the screen (the top popup, else the page), as commands resolve it; null if none.</summary>
        public VisualElement Find(string name) => OnMain(() => TopPage is VisualElement top ? UiTree.Find(top, name) : null);

        /// <summary>Starts the real app (Brarinex.App.App) and returns the first screen.</summary>
        public string Start() => Start(() => new Brarinex.App.App());

        /// <summary>Starts the app that <paramref name="createApp"/> makes, as a phone head does, and returns the first screen.</summary>
        public string Start(Func<Application> createApp)
        {
            if (started) throw new InvalidOperationException("this driver has started already");
            started = true;
            Platform.UnhandledException += OnUnhandledException;
            Platform.AfterWorkItem += SyncPages;
            OnMain(() =>
            {
                if (PopupNavigation.Instance.PopupStack.Count > 0) PopupNavigation.Instance.PopAllAsync(false);
                PopupNavigation.Instance.Pushed += OnPopupPushed;
                PopupNavigation.Instance.Popping += OnPopupPopping;
                MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => AddDialog(new Dialog { Alert = args }));
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => AddDialog(new Dialog { Sheet = args }));
                App = createApp();
                App.SendStart();
            });
            Settle();
            return Screen();
        }

        public void Dispose()
        {
            if (!started) return;
            Platform.UnhandledException -= OnUnhandledException;
            Platform.AfterWorkItem -= SyncPages;
            OnMain(() =>
            {
                PopupNavigation.Instance.Pushed -= OnPopupPushed;
                PopupNavigation.Instance.Popping -= OnPopupPopping;
                MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
                MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            });
        }

        /// <summary>Waits until the app settles (see <see cref="ConsolePlatform.WaitIdle"/>); false if it was still busy at the cap.</summary>
        public bool Settle() => Platform.WaitIdle(Quiet, Cap, () => PendingDialog != null);

        /// <summary>Runs one command (see <see cref="Help"/>), lets the app settle and returns the screen, after a line saying why if the command could not be done.</summary>
        public string Execute(string command)
        {
            string problem;
            try
            {
                problem = OnMain(() => Run(command));
            }
            catch (Exception e) when (e is not CommandException)
            {
                problem = "command failed: " + e.GetType().Name + ": " + e.Message;
                lock (gate) errors.Add(e);
            }
            if (problem != null && Strict) throw new CommandException(problem);
            var settled = Settle();
            var screen = Screen();
            if (!settled) screen = "(still busy after " + Cap.TotalSeconds + " s)\n" + screen;
            return problem == null ? screen : "? " + problem + "\n" + screen;
        }

        // ---- the head's part ----

        void OnUnhandledException(Exception e)
        {
            lock (gate) errors.Add(e);
        }

        void AddDialog(Dialog dialog)
        {
            lock (gate) dialogs.Add(dialog);
        }

        void OnPopupPushed(object sender, PopupNavigationEventArgs e)
        {
            e.Page.IsPlatformEnabled = true;
            e.Page.SendAppearing();
        }

        void OnPopupPopping(object sender, PopupNavigationEventArgs e) => e.Page.SendDisappearing();

        /// <summary>The pages on screen, outermost first: MainPage (or the top modal) and the current page of each container in it.</summary>
        List<Page> VisibleChain()
        {
            var chain = new List<Page>();
            var app = App ?? Application.Current;
            var main = app?.MainPage;
            Page page = main?.Navigation.ModalStack.LastOrDefault() ?? main;
            while (page != null && !chain.Contains(page))
            {
                chain.Add(page);
                page = page switch
                {
                    FlyoutPage flyout => flyout.Detail,
                    IPageContainer<Page> container => container.CurrentPage,
                    _ => null,
                };
            }
            return chain;
        }

        /// <summary>
        /// After each piece of main-thread work: marks the pages on screen as rendered (IsPlatformEnabled)
        /// and, when the page on screen has changed (push, pop, a new MainPage, a modal), sends
        /// Disappearing to the pages that went and Appearing to those that came. Popups do not count.
        /// </summary>
        void SyncPages()
        {
            for (int round = 0; round < 10; round++)
            {
                var chain = VisibleChain();
                foreach (var page in chain)
                {
                    if (!page.IsPlatformEnabled) page.IsPlatformEnabled = true;
                    if (page is NavigationPage navigation)
                        foreach (var stacked in navigation.Navigation.NavigationStack)
                            if (!stacked.IsPlatformEnabled) stacked.IsPlatformEnabled = true;
                }
                if (chain.SequenceEqual(shownPages)) return;
                var gone = shownPages.Where(p => !chain.Contains(p)).Reverse().ToList();
                var came = chain.Where(p => !shownPages.Contains(p)).ToList();
                shownPages = chain;
                foreach (var page in gone) page.SendDisappearing();
                foreach (var page in came) page.SendAppearing();
            }
        }

        // ---- the user's part ----

        /// <summary>Runs a command on the main thread; returns why it could not be done, or null.</summary>
        string Run(string line)
        {
            var tokens = Tokens(line ?? "");
            if (tokens.Count == 0) return null;
            var verb = tokens[0].Text.ToLowerInvariant();
            var args = tokens.Skip(1).ToList();
            var top = (VisualElement)((Page)PopupNavigation.Instance.PopupStack.LastOrDefault() ?? VisibleChain().LastOrDefault());
            if (top == null) return "no page on screen";

            var dialog = PendingDialog;
            switch (verb)
            {
                case "show": return null;
                case "help": return Help;
                case "ok": return dialog == null ? "no dialog open" : Answer(dialog, dialog.IsActionSheet ? (dialog.Choices.Count == 1 ? 1 : 0) : 1, cancel: false);
                case "cancel": return dialog == null ? "no dialog open" : Answer(dialog, 0, cancel: true);
                case "answer":
                    if (dialog == null) return "no dialog open";
                    if (args.Count != 1 || !int.TryParse(args[0].Text, out var n)) return "answer N: N from 1";
                    return Answer(dialog, n, cancel: false);
            }
            if (dialog != null)
            {
                if (verb == "back") return Answer(dialog, 0, cancel: true);
                return "a dialog is open: answer it with ok, cancel or answer N";
            }

            switch (verb)
            {
                case "back": return Back();
                case "tap":
                {
                    if (args.Count == 1 && args[0].Text == "outside" && UiTree.Find(top, "outside") == null)
                    {
                        if (top is not PopupPage popup) return "tap outside: no popup open";
                        _ = popup.SendBackgroundClick();
                        return null;
                    }
                    var (target, used, problem) = Target(top, args, itemDefault: true);
                    if (problem != null) return problem;
                    if (used != args.Count) return "tap NAME | tap LIST INDEX [NAME]";
                    var action = UiTree.TapAction(target);
                    if (action == null) return Describe(target) + ": tapping it does nothing" + (UiTree.IsShown(target) ? "" : " (not visible)");
                    action.Run();
                    return null;
                }
                case "hold":
                {
                    var (target, used, problem) = Target(top, args, itemDefault: true);
                    if (problem != null) return problem;
                    var action = UiTree.HoldAction(target);
                    if (action == null) return Describe(target) + ": a long press does nothing";
                    action.Run();
                    return null;
                }
                case "check":
                {
                    var (target, _, problem) = Target(top, args);
                    if (problem != null) return problem;
                    if (target is not (CheckBox or RadioButton or Switch)) return Describe(target) + " is not a check box, radio button or switch";
                    if (!target.IsEnabled) return Describe(target) + " is disabled";
                    UiTree.OwnTapAction(target).Run();
                    return null;
                }
                case "type":
                {
                    var (target, used, problem) = Target(top, args);
                    if (problem != null) return problem;
                    var text = used < args.Count ? line.Substring(args[used].Start).Trim() : "";
                    if (text.Length >= 2 && text[0] == '"' && text[^1] == '"') text = text.Substring(1, text.Length - 2);
                    return Type(target, text);
                }
                case "enter":
                {
                    var (target, _, problem) = Target(top, args);
                    if (problem != null) return problem;
                    switch (target)
                    {
                        case Entry entry: entry.SendCompleted(); return null;
                        case SearchBar search: search.OnSearchButtonPressed(); return null;
                        case Editor editor: editor.SendCompleted(); return null;
                        default: return Describe(target) + " is not a text field";
                    }
                }
                case "pick":
                {
                    if (args.Count < 2 || !int.TryParse(args[^1].Text, out var index)) return "pick NAME INDEX (INDEX from 0)";
                    var (target, used, problem) = Target(top, args.Take(args.Count - 1).ToList());
                    if (problem != null) return problem;
                    return Pick(target, index);
                }
                case "scroll":
                {
                    var (target, _, problem) = Target(top, args);
                    if (problem != null) return problem;
                    if (target is not ItemsView list) return Describe(target) + " is not a CollectionView";
                    if (list.RemainingItemsThreshold >= 0) list.SendRemainingItemsThresholdReached();
                    return null;
                }
                default:
                    return "unknown command '" + verb + "'\n" + Help;
            }
        }

        static string Describe(Element element) =>
            element.GetType().Name + " " + (UiTree.Name(element) ?? UiTree.Text(element) ?? UiTree.ImageName(element) ?? "");

        /// <summary>
        /// Resolves NAME or LIST INDEX NAME (or, with itemDefault, LIST INDEX: the item's first label,
        /// as a finger on the row would touch). Returns the element and how many arguments it took.
        /// </summary>
        (VisualElement Target, int Used, string Problem) Target(VisualElement top, List<Token> args, bool itemDefault = false)
        {
            if (args.Count == 0) return (null, 0, "which element? (NAME)");
            var first = UiTree.Find(top, args[0].Text);
            if (args.Count >= 2 && int.TryParse(args[1].Text, out var index) && (first is ItemsView || first is ListView))
            {
                var items = UiTree.Items(first);
                if (index < 0 || index >= items.Count) return (null, 0, $"{args[0].Text} has {items.Count} items (index from 0)");
                var itemView = items[index].View;
                if (args.Count >= 3)
                {
                    var inner = UiTree.Find(itemView, args[2].Text);
                    return inner == null ? (null, 0, $"no '{args[2].Text}' in item {index} of {args[0].Text}") : (inner, 3, null);
                }
                if (!itemDefault) return (null, 0, "which element of the item? (LIST INDEX NAME)");
                return (UiTree.Descendants(itemView).OfType<Label>().FirstOrDefault() ?? (VisualElement)itemView, 2, null);
            }
            return first == null ? (null, 0, $"no '{args[0].Text}' on the screen") : (first, 1, null);
        }

        static string Type(VisualElement target, string text)
        {
            if (!target.IsEnabled) return Describe(target) + " is disabled";
            switch (target)
            {
                case InputView input:
                    if (input.IsReadOnly) return Describe(target) + " is read-only";
                    if (input.MaxLength >= 0 && text.Length > input.MaxLength) text = text.Substring(0, input.MaxLength);
                    Focus(target, true);
                    UiTree.SetFromUser(input, InputView.TextProperty, text);
                    Focus(target, false);
                    return null;
                case DatePicker date:
                    if (!DateTime.TryParse(text, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var day))
                        return "type DATEPICKER yyyy/MM/dd";
                    Focus(target, true);
                    UiTree.SetFromUser(date, DatePicker.DateProperty, day.Date);
                    Focus(target, false);
                    return null;
                default:
                    return Describe(target) + " takes no typing";
            }
        }

        /// <summary>Focus or unfocus as a renderer reports it (raises Focused / Unfocused).</summary>
        static void Focus(VisualElement element, bool focused) =>
            ((IElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, focused);

        static string Pick(VisualElement target, int index)
        {
            switch (target)
            {
                case ItemsView list:
                {
                    var items = UiTree.Items(list);
                    if (index < 0 || index >= items.Count) return $"the list has {items.Count} items (index from 0)";
                    var select = UiTree.SelectAction(list, items[index].Item);
                    if (select == null) return "the list does not select items (SelectionMode None)";
                    select.Run();
                    return null;
                }
                case ListView listView:
                {
                    var cells = ((ITemplatedItemsView<Cell>)listView).TemplatedItems;
                    if (index < 0 || index >= cells.Count) return $"the list has {cells.Count} items (index from 0)";
                    listView.NotifyRowTapped(index, cells[index]);
                    return null;
                }
                case Picker picker:
                    if (index < 0 || index >= picker.Items.Count) return $"the picker has {picker.Items.Count} entries (index from 0)";
                    Focus(picker, true);
                    UiTree.SetFromUser(picker, Picker.SelectedIndexProperty, index);
                    Focus(picker, false);
                    return null;
                case TabView tabs:
                    if (index < 0 || index >= tabs.TabItems.Count) return $"there are {tabs.TabItems.Count} tabs (index from 0)";
                    UiTree.SetFromUser(tabs, TabView.SelectedIndexProperty, index);
                    return null;
                case SelectionView selection:
                    var options = selection.Children.OfType<Button>().ToList();
                    if (index < 0 || index >= options.Count) return $"there are {options.Count} options (index from 0)";
                    options[index].SendClicked();
                    return null;
                default:
                    return Describe(target) + " is not a list, picker, tab view or selection view";
            }
        }

        string Answer(Dialog dialog, int choice, bool cancel)
        {
            if (!cancel && (choice < 1 || choice > dialog.Choices.Count)) return $"answer 1 to {dialog.Choices.Count}";
            lock (gate) dialogs.Remove(dialog);
            if (dialog.Alert != null)
                dialog.Alert.SetResult(!cancel && dialog.Alert.Accept != null && choice == 1);
            else
                dialog.Sheet.SetResult(cancel ? dialog.Sheet.Cancel : dialog.Choices[choice - 1]);
            return null;
        }

        /// <summary>The hardware back button: the top popup first, then a modal page, then the navigation stack.</summary>
        string Back()
        {
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (popup != null)
            {
                if (!popup.SendBackButtonPressed()) _ = PopupNavigation.Instance.PopAsync();
                return null;
            }
            var main = (App ?? Application.Current)?.MainPage;
            if (main == null) return "no page on screen";
            var modal = main.Navigation.ModalStack.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed()) _ = main.Navigation.PopModalAsync();
                return null;
            }
            var before = VisibleChain().LastOrDefault();
            if (!main.SendBackButtonPressed()) return "back on the first page: a phone would leave the app";
            return VisibleChain().LastOrDefault() == before ? "back: " + before?.GetType().Name + " took the back button and stays" : null;
        }

        // ---- the screen ----

        /// <summary>The screen as text: the page's title, the visible content (the top popup's, when one is open), open dialogs and new errors.</summary>
        public string Screen() => OnMain(() =>
        {
            var lines = new List<string>();
            var chain = VisibleChain();
            var page = chain.LastOrDefault();
            if (page == null)
            {
                lines.Add("== (no page) ==");
            }
            else
            {
                var stack = page.Navigation.NavigationStack;
                lines.Add("== " + page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : ": " + page.Title)
                    + (stack.Count > 1 ? "  (back: " + string.Join(" > ", stack.Take(stack.Count - 1).Select(p => p.GetType().Name)) + ")" : "") + " ==");
                var popups = PopupNavigation.Instance.PopupStack;
                if (popups.Count > 0)
                {
                    var popup = popups[popups.Count - 1];
                    lines.Add("-- popup " + popup.GetType().Name + (popups.Count > 1 ? " (over " + string.Join(", ", popups.Take(popups.Count - 1).Select(p => p.GetType().Name)) + ")" : "") + " --");
                    UiTree.Print(popup, lines, "");
                }
                else
                {
                    UiTree.Print(page, lines, "");
                }
            }
            lock (gate)
            {
                foreach (var dialog in dialogs) lines.Add(dialog.ToString());
                foreach (var e in errors.Skip(errorsShown))
                {
                    var at = e.StackTrace?.Split('\n').FirstOrDefault()?.Trim();
                    lines.Add("!! unhandled " + e.GetType().Name + ": " + e.Message + (at != null ? " " + at : ""));
                }
                errorsShown = errors.Count;
            }
            return string.Join("\n", lines);
        });

        // ---- command words ----

        readonly struct Token
        {
            public Token(string text, int start) { Text = text; Start = start; }
            public string Text { get; }
            public int Start { get; }
        }

        /// <summary>Splits a command into words; "double quotes" keep spaces in one word.</summary>
        static List<Token> Tokens(string line)
        {
            var tokens = new List<Token>();
            int i = 0;
            while (i < line.Length)
            {
                while (i < line.Length && char.IsWhiteSpace(line[i])) i++;
                if (i >= line.Length) break;
                int start = i;
                if (line[i] == '"')
                {
                    int end = line.IndexOf('"', i + 1);
                    if (end < 0) end = line.Length;
                    tokens.Add(new Token(line.Substring(i + 1, end - i - 1), start));
                    i = end + 1;
                }
                else
                {
                    while (i < line.Length && !char.IsWhiteSpace(line[i])) i++;
                    tokens.Add(new Token(line.Substring(start, i - start), start));
                }
            }
            return tokens;
        }
    }
}

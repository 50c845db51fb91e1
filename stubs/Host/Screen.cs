// Host: the device's screen, touch and keys, as text. Part of the console host (stubs/Host) that
// stands in for an Android handheld; reusable by tests. It knows no app types: it drives a
// FormsAppCompatActivity and reads what Xamarin.Forms shows through Application.Current.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Acr.UserDialogs;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Host
{
    /// <summary>One numbered thing on the screen (a control, a list row, a toolbar item "tN").</summary>
    public sealed class ScreenItem
    {
        internal ScreenItem(string number, string kind, object element, string text)
        {
            Number = number;
            Kind = kind;
            Element = element;
            Text = text;
        }

        public string Number { get; }
        /// <summary>label, button, imagebutton, entry, search, picker, switch, radio, list, row,
        /// toolbar.</summary>
        public string Kind { get; }
        /// <summary>The Forms element (View, Cell, ToolbarItem); for a row, its Cell.</summary>
        public object Element { get; }
        /// <summary>The text printed for it (without number and kind).</summary>
        public string Text { get; }

        internal ListView List;
        internal int Index;
    }

    /// <summary>An open dialog (Forms' DisplayAlert / DisplayActionSheet / DisplayPromptAsync).</summary>
    public sealed class ScreenDialog
    {
        internal ScreenDialog(object args) => Args = args;

        internal object Args { get; }
        public string Title => (Args as AlertArguments)?.Title ?? (Args as ActionSheetArguments)?.Title ?? (Args as PromptArguments)?.Title;
        public string Message => (Args as AlertArguments)?.Message ?? (Args as PromptArguments)?.Message;
        /// <summary>The action sheet's choices in printed order.</summary>
        public IReadOnlyList<string> Choices => Args is ActionSheetArguments s ? s.Buttons.ToList() : (IReadOnlyList<string>)new string[0];
    }

    /// <summary>
    /// The screen of the hosted app. Start() creates the activity (OnCreate) on the UI thread; Run()
    /// performs one command like a user and returns the screen afterwards, once the UI thread has
    /// settled. Numbers in commands refer to the last screen returned.
    /// </summary>
    public sealed class Screen : IHostPresenter, IDisposable
    {
        public const string Help =
            "commands: tap N | tap tN (toolbar) | type N TEXT (+Enter) | set N TEXT (no Enter) | pick N K | tab K | scroll N [up] | " +
            "ok | cancel | choose K | answer TEXT | scan CODE | enter | back | notification N | show | wait MS | quit";

        /// <summary>How long the UI thread must be idle before the screen is read.</summary>
        private static readonly TimeSpan Quiet = TimeSpan.FromMilliseconds(200);

        /// <summary>List rows visible at once (ItemAppearing fires for these; `scroll` shows more).</summary>
        private const int RowsPerScreen = 8;

        private readonly object _lock = new object();
        private readonly List<ScreenDialog> _dialogs = new List<ScreenDialog>();
        private readonly List<string> _toasts = new List<string>();
        private readonly List<string> _newToasts = new List<string>();
        private readonly List<(int Id, Android.App.Notification Notification)> _notifications = new List<(int, Android.App.Notification)>();
        private readonly List<string> _newSystem = new List<string>();
        private readonly ConditionalWeakTable<ListView, ListState> _lists = new ConditionalWeakTable<ListView, ListState>();
        private List<ScreenItem> _items = new List<ScreenItem>();
        private string _loading;
        private bool _inCommand;
        private bool _firedAppearing;

        public Screen(FormsAppCompatActivity activity)
        {
            Activity = activity ?? throw new ArgumentNullException(nameof(activity));
        }

        private FormsAppCompatActivity Activity { get; }

        public UiThread Ui => UiThread.Main;

        /// <summary>The longest wait for async work a command started (network calls etc.).</summary>
        public TimeSpan MaxWait { get; set; } = TimeSpan.FromSeconds(20);

        /// <summary>The last screen text returned.</summary>
        public string Text { get; private set; } = "";

        /// <summary>The numbered items of the last screen.</summary>
        public IReadOnlyList<ScreenItem> Items => _items;

        /// <summary>The dialog on top, or null.</summary>
        public ScreenDialog Dialog { get { lock (_lock) return _dialogs.LastOrDefault(); } }

        /// <summary>Every toast shown since Start.</summary>
        public IReadOnlyList<string> Toasts { get { lock (_lock) return _toasts.ToList(); } }

        /// <summary>Raised (on any thread) when the page, a dialog, a toast or the loading text changes
        /// outside a command: the console host prints the screen then.</summary>
        public event Action Changed;

        /// <summary>Becomes the presenter, then creates the activity (OnCreate on the UI thread:
        /// Forms.Init, new App, LoadApplication) and returns the first screen.</summary>
        public string Start()
        {
            FormsAppCompatActivity.Presenter = this;
            MessagingCenter.Subscribe<object, string>(this, UserDialogs.ToastMessage, (s, text) => OnToast(text));
            MessagingCenter.Subscribe<object, string>(this, UserDialogs.LoadingMessage, (s, text) => OnLoading(text));
            Android.App.NotificationManager.Instance.Posted += OnNotification;
            Android.Content.Context.ActivityStarted += OnActivityStarted;
            return Run(() => Activity.PerformCreate(null), null);
        }

        /// <summary>Runs one command (see Help) and returns the screen afterwards.</summary>
        public string Run(string command)
        {
            command = (command ?? "").Trim();
            string verb = command.Split(' ')[0].ToLowerInvariant();
            string rest = command.Length > verb.Length ? command.Substring(verb.Length).Trim() : "";
            try
            {
                switch (verb)
                {
                    case "": case "show": return Run(null, null);
                    case "help": return Run(null, Help);
                    case "wait":
                        System.Threading.Thread.Sleep(int.TryParse(rest, out var ms) ? ms : 1000);
                        return Run(null, null);
                    case "tap": return Run(() => Tap(Find(rest)), null);
                    case "type": { var (item, text) = ItemAndText(rest); return Run(() => Type(item, text, enter: true), null); }
                    case "set": { var (item, text) = ItemAndText(rest); return Run(() => Type(item, text, enter: false), null); }
                    case "pick": { var (item, text) = ItemAndText(rest); return Run(() => Pick(item, ParseNumber(text)), null); }
                    case "tab": { int k = ParseNumber(rest); return Run(() => Tab(k), null); }
                    case "scroll":
                        {
                            var (item, text) = ItemAndText(rest, textRequired: false);
                            bool up = text.Equals("up", StringComparison.OrdinalIgnoreCase);
                            return Run(() => Scroll(item, up), null);
                        }
                    case "ok": return Answer(d => AnswerOk(d));
                    case "cancel": return Answer(d => AnswerCancel(d));
                    case "choose": { int k = ParseNumber(rest); return Answer(d => Choose(d, k)); }
                    case "answer": return Answer(d => AnswerText(d, rest));
                    case "scan":
                        if (rest.Length == 0) throw new CommandException("scan what?");
                        return Run(() => Activity.DispatchKeyEvent(new KeyEvent(KeyEventActions.Multiple, Keycode.Unknown, rest)), null);
                    case "enter": return Run(Enter, null);
                    case "back": return Run(() => Activity.OnBackPressed(), null);
                    case "notification":
                        {
                            int k = ParseNumber(rest);
                            Android.App.Notification notification;
                            lock (_lock)
                            {
                                if (k < 1 || k > _notifications.Count) throw new CommandException("no notification " + k);
                                notification = _notifications[k - 1].Notification;
                                if (notification.AutoCancel) _notifications.RemoveAt(k - 1);
                            }
                            return Run(() => notification.ContentIntent?.Send(), null);
                        }
                    default: throw new CommandException("unknown command " + verb + " (help lists them)");
                }
            }
            catch (CommandException e)
            {
                return Run(null, "! " + e.Message);
            }
        }

        /// <summary>Waits until the UI thread is idle (see UiThread.WaitForIdle); false on timeout.</summary>
        public bool Settle() => Ui.WaitForIdle(Quiet, MaxWait, () => { lock (_lock) return _dialogs.Count > 0; });

        public void Dispose()
        {
            if (FormsAppCompatActivity.Presenter == this)
                FormsAppCompatActivity.Presenter = null;
            MessagingCenter.Unsubscribe<object, string>(this, UserDialogs.ToastMessage);
            MessagingCenter.Unsubscribe<object, string>(this, UserDialogs.LoadingMessage);
            Android.App.NotificationManager.Instance.Posted -= OnNotification;
            Android.Content.Context.ActivityStarted -= OnActivityStarted;
        }

        // ---- running ---------------------------------------------------------------------------

        private string Run(Action action, string note)
        {
            var head = new List<string>();
            if (note != null)
                head.Add(note);
            lock (_lock) _inCommand = true;
            try
            {
                if (action != null)
                {
                    try { Ui.Invoke(action); }
                    catch (CommandException e) { head.Add("! " + e.Message); }
                    catch (Exception e) { head.Add("!! error: " + Describe(e)); }
                }
                bool settled = Settle();
                string text = null;
                for (int round = 0; round < 4; round++)
                {
                    _firedAppearing = false;
                    text = Ui.Invoke(() => Render(head));
                    if (!_firedAppearing)
                        break;
                    settled = Settle();
                }
                if (!settled)
                    text += "\n! still busy after " + MaxWait.TotalSeconds + " s";
                // Cleared after the last round, so a toast shown before a page appeared stays in it.
                lock (_lock) { _newToasts.Clear(); _newSystem.Clear(); }
                Text = text;
                return text;
            }
            finally
            {
                lock (_lock) _inCommand = false;
            }
        }

        private string Answer(Action<ScreenDialog> answer)
        {
            var dialog = Dialog ?? throw new CommandException("no dialog is open");
            return Run(() =>
            {
                answer(dialog);
                lock (_lock) _dialogs.Remove(dialog);
            }, null);
        }

        private static string Describe(Exception e)
        {
            e = e is AggregateException a && a.InnerExceptions.Count == 1 ? a.InnerException : e;
            return e.GetType().Name + ": " + e.Message;
        }

        // ---- presenter (called on the UI thread) ------------------------------------------------

        void IHostPresenter.ShowAlert(AlertArguments args) => AddDialog(args);
        void IHostPresenter.ShowActionSheet(ActionSheetArguments args) => AddDialog(args);
        void IHostPresenter.ShowPrompt(PromptArguments args) => AddDialog(args);
        void IHostPresenter.ScreenChanged() => Notify();

        private void AddDialog(object args)
        {
            lock (_lock) _dialogs.Add(new ScreenDialog(args));
            Notify();
        }

        private void OnToast(string text)
        {
            lock (_lock)
            {
                _toasts.Add(text);
                _newToasts.Add(text);
            }
            Notify();
        }

        private void OnNotification(int id, Android.App.Notification notification)
        {
            lock (_lock)
            {
                _notifications.RemoveAll(n => n.Id == id);
                _notifications.Add((id, notification));
            }
            Notify();
        }

        private void OnActivityStarted(Android.Content.Intent intent)
        {
            lock (_lock) _newSystem.Add("android: started " + intent.Action + " " + intent.Data + " (" + intent.Type + ")");
            Notify();
        }

        private void OnLoading(string text)
        {
            lock (_lock) _loading = text;
            Notify();
        }

        private void Notify()
        {
            bool outside;
            lock (_lock) outside = !_inCommand;
            if (outside)
                Changed?.Invoke();
        }

        // ---- commands (run on the UI thread) -----------------------------------------------------

        private sealed class CommandException : Exception
        {
            public CommandException(string message) : base(message) { }
        }

        private ScreenItem Find(string number)
        {
            number = number.Trim();
            if (number.Length == 0) throw new CommandException("which number?");
            return _items.FirstOrDefault(i => string.Equals(i.Number, number, StringComparison.OrdinalIgnoreCase))
                   ?? throw new CommandException("nothing numbered " + number + " on the screen");
        }

        private (ScreenItem, string) ItemAndText(string rest, bool textRequired = true)
        {
            int space = rest.IndexOf(' ');
            string number = space < 0 ? rest : rest.Substring(0, space);
            string text = space < 0 ? "" : rest.Substring(space + 1);
            if (textRequired && space < 0) throw new CommandException("missing text after the number (\"\" for none)");
            if (text == "\"\"")
                text = "";
            return (Find(number), text);
        }

        private static int ParseNumber(string text)
        {
            if (!int.TryParse(text.Trim(), out int n) || n < 1)
                throw new CommandException("not a number: " + text);
            return n;
        }

        private static void RequireEnabled(ScreenItem item)
        {
            if (item.Element is VisualElement v && !v.IsEnabled || item.Element is MenuItem m && !m.IsEnabled)
                throw new CommandException(item.Number + " is disabled");
        }

        private void Tap(ScreenItem item)
        {
            RequireEnabled(item);
            switch (item.Element)
            {
                case ToolbarItem toolbar: ((IMenuItemController)toolbar).Activate(); break;
                case Cell cell: item.List.NotifyRowTapped(item.Index, cell); break;
                case Button button: ((IButtonController)button).SendClicked(); break;
                case ImageButton imageButton: imageButton.SendClicked(); break;
                case Switch sw: SetFromUser(sw, Switch.IsToggledProperty, !sw.IsToggled); break;
                case RadioButton rb: SetFromUser(rb, RadioButton.IsCheckedProperty, true); break;
                case InputView _:
                case Picker _:
                    Activity.SetFocus((VisualElement)item.Element); break;
                default: throw new CommandException(item.Number + " (" + item.Kind + ") does nothing when tapped");
            }
        }

        private static void SetFromUser(BindableObject target, BindableProperty property, object value)
            => ((IElementController)target).SetValueFromRenderer(property, value);

        private void Type(ScreenItem item, string text, bool enter)
        {
            RequireEnabled(item);
            if (!(item.Element is Entry || item.Element is SearchBar))
                throw new CommandException(item.Number + " is not a text field");
            var input = (InputView)item.Element;
            Activity.SetFocus(input);
            SetFromUser(input, input is SearchBar ? SearchBar.TextProperty : Entry.TextProperty, text);
            if (enter)
            {
                if (input is Entry entry) ((IEntryController)entry).SendCompleted();
                else ((ISearchBarController)input).OnSearchButtonPressed();
            }
        }

        private void Pick(ScreenItem item, int k)
        {
            RequireEnabled(item);
            if (!(item.Element is Picker picker))
                throw new CommandException(item.Number + " is not a picker");
            if (k > picker.Items.Count)
                throw new CommandException("the picker has " + picker.Items.Count + " items");
            Activity.SetFocus(picker);
            SetFromUser(picker, Picker.SelectedIndexProperty, k - 1);
        }

        private void Tab(int k)
        {
            var tabs = Activity.VisibleChain.OfType<MultiPage<Page>>().LastOrDefault()
                       ?? throw new CommandException("this page has no tabs");
            var children = tabs.Children;
            if (k > children.Count) throw new CommandException("there are " + children.Count + " tabs");
            tabs.CurrentPage = children[k - 1];
        }

        private void Scroll(ScreenItem item, bool up)
        {
            if (!(item.Element is ListView list) || !_lists.TryGetValue(list, out var state))
                throw new CommandException(item.Number + " is not a list");
            state.Start = up ? Math.Max(0, state.Start - RowsPerScreen) : Math.Min(state.Start + RowsPerScreen, Math.Max(0, state.Count - 1));
        }

        /// <summary>The hardware Enter key (device 7), pressed and released.</summary>
        private void Enter()
        {
            foreach (var action in new[] { KeyEventActions.Down, KeyEventActions.Up })
                Activity.DispatchKeyEvent(new KeyEvent(action, Keycode.Enter, null, deviceId: 7, source: InputSourceType.Keyboard, scanCode: 28));
        }

        private static void AnswerOk(ScreenDialog d)
        {
            switch (d.Args)
            {
                case AlertArguments a: a.SetResult(a.Accept != null); break;
                case PromptArguments p: p.SetResult(p.InitialValue ?? ""); break;
                default: throw new CommandException("choose K or cancel");
            }
        }

        private static void AnswerCancel(ScreenDialog d)
        {
            switch (d.Args)
            {
                case AlertArguments a: a.SetResult(false); break;
                case ActionSheetArguments s: s.SetResult(s.Cancel); break;
                case PromptArguments p: p.SetResult(null); break;
            }
        }

        private static void Choose(ScreenDialog d, int k)
        {
            if (!(d.Args is ActionSheetArguments s)) throw new CommandException("choose is for action sheets");
            var choices = d.Choices;
            if (k > choices.Count) throw new CommandException("there are " + choices.Count + " choices");
            s.SetResult(choices[k - 1]);
        }

        private static void AnswerText(ScreenDialog d, string text)
        {
            if (!(d.Args is PromptArguments p)) throw new CommandException("answer is for prompts");
            if (p.MaxLength > 0 && text.Length > p.MaxLength)
                text = text.Substring(0, p.MaxLength);
            p.SetResult(text);
        }

        // ---- rendering (on the UI thread) --------------------------------------------------------

        private sealed class ListState
        {
            public object Source;
            public int Start;
            public int Count;
            public readonly List<(object Item, Cell Cell)> Shown = new List<(object, Cell)>();
        }

        private sealed class Writer
        {
            public readonly StringBuilder Text = new StringBuilder();
            public readonly List<ScreenItem> Items = new List<ScreenItem>();
            public int Next = 1;

            public ScreenItem Add(string kind, object element, string text, bool line = true)
            {
                var item = new ScreenItem((Next++).ToString(), kind, element, text);
                Items.Add(item);
                if (line)
                    Text.Append(item.Number).Append(' ').Append(kind).Append(text.Length > 0 ? " " + text : "").Append('\n');
                return item;
            }

            public void Line(string text) => Text.Append(text).Append('\n');
        }

        private string Render(List<string> head)
        {
            var w = new Writer();
            foreach (var line in head)
                w.Line(line);
            foreach (var e in Ui.TakeErrors())
                w.Line("!! error: " + Describe(e));

            var chain = Activity.VisibleChain;
            var page = Activity.VisiblePage;
            if (page == null)
                w.Line("(no page)");
            else
            {
                var app = Application.Current;
                bool modal = app != null && app.NavigationProxy.ModalStack.Contains(chain[0]);
                var titles = chain.Where(p => !(p is NavigationPage) && !string.IsNullOrWhiteSpace(p.Title)).Select(p => Clean(p.Title)).ToList();
                w.Line("== " + (titles.Count > 0 ? string.Join(" > ", titles) : page.GetType().Name) + " =="
                       + (modal ? " (modal)" : "") + (chain.Any(p => p.IsBusy) ? " (busy)" : ""));

                var tabs = chain.OfType<MultiPage<Page>>().LastOrDefault();
                if (tabs != null)
                    w.Line("tabs: " + string.Join(" | ", tabs.Children.Select((p, i) => (p == tabs.CurrentPage ? "*" : "") + (i + 1) + " " + Clean(p.Title))));

                var toolbar = chain.SelectMany(p => p.ToolbarItems).OrderBy(t => t.Order == ToolbarItemOrder.Secondary ? 1 : 0).ToList();
                if (toolbar.Count > 0)
                {
                    var parts = new List<string>();
                    int t = 1;
                    foreach (var ti in toolbar)
                    {
                        var text = "[" + (string.IsNullOrEmpty(ti.Text) ? ImageName(ti.IconImageSource) : Clean(ti.Text)) + "]" + (ti.IsEnabled ? "" : "(off)");
                        var item = new ScreenItem("t" + t++, "toolbar", ti, text);
                        w.Items.Add(item);
                        parts.Add(item.Number + " " + text);
                    }
                    w.Line("toolbar: " + string.Join(" | ", parts));
                }

                if (page is ContentPage content)
                    Walk(w, content.Content);
            }

            lock (_lock)
            {
                foreach (var toast in _newToasts)
                    w.Line("toast: " + Clean(toast));
                foreach (var line in _newSystem)
                    w.Line(line);
                for (int n = 0; n < _notifications.Count; n++)
                    w.Line("notification " + (n + 1) + ": " + Clean(_notifications[n].Notification.ContentTitle) + " - " + Clean(_notifications[n].Notification.ContentText));
                if (_loading != null)
                    w.Line("loading: " + (_loading.Length > 0 ? Clean(_loading) : "..."));
                for (int i = 0; i < _dialogs.Count; i++)
                    w.Line((i < _dialogs.Count - 1 ? "(under) " : "") + DescribeDialog(_dialogs[i]));
            }
            _items = w.Items;
            return w.Text.ToString().TrimEnd('\n');
        }

        private static string DescribeDialog(ScreenDialog d)
        {
            string title = string.IsNullOrEmpty(d.Title) ? "" : " \"" + Clean(d.Title) + "\"";
            string message = string.IsNullOrEmpty(d.Message) ? "" : ": " + Clean(d.Message);
            switch (d.Args)
            {
                case AlertArguments a:
                    return "alert" + title + message + "  " + (a.Accept != null ? "[ok: " + Clean(a.Accept) + "] [cancel: " + Clean(a.Cancel) + "]" : "[ok: " + Clean(a.Cancel) + "]");
                case ActionSheetArguments s:
                    return "sheet" + title + ": " + string.Join(" | ", d.Choices.Select((c, i) => (i + 1) + " " + Clean(c)))
                           + (s.Cancel != null ? "  [cancel: " + Clean(s.Cancel) + "]" : "");
                case PromptArguments p:
                    return "prompt" + title + message + (string.IsNullOrEmpty(p.Placeholder) ? "" : " (\"" + Clean(p.Placeholder) + "\")")
                           + (string.IsNullOrEmpty(p.InitialValue) ? "" : " = \"" + Clean(p.InitialValue) + "\"")
                           + "  [answer TEXT: " + Clean(p.Accept) + "] [cancel: " + Clean(p.Cancel) + "]";
            }
            return "";
        }

        internal static string Clean(string text)
            => string.Join(" / ", (text ?? "").Replace("\r", "").Split('\n').Select(s => s.Trim()).Where(s => s.Length > 0));

        private static string ImageName(ImageSource source)
        {
            switch (source)
            {
                case null: return "image";
                case FileImageSource f: return f.File;
                default: return source.GetType().Name;
            }
        }

        private static string LabelText(Label label)
            => label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;

        private static string Off(VisualElement v) => v.IsEnabled ? "" : " (off)";

        private static string FieldText(InputView input, string placeholder)
        {
            string text = input.Text ?? "";
            if (input is Entry e && e.IsPassword)
                text = new string('*', text.Length);
            return (string.IsNullOrEmpty(placeholder) ? "" : "\"" + Clean(placeholder) + "\" ") + "= \"" + Clean(text) + "\""
                   + (input.IsFocused ? " (focus)" : "");
        }

        private static string PickerText(Picker p)
        {
            var items = p.Items.Select((s, i) => (i == p.SelectedIndex ? "*" : "") + (i + 1) + " " + Clean(s));
            return (string.IsNullOrEmpty(p.Title) ? "" : "\"" + Clean(p.Title) + "\" ") + string.Join(" | ", items)
                   + (p.SelectedIndex < 0 ? " (none)" : "");
        }

        /// <summary>Describes a leaf control (null if it is not one).</summary>
        private static (string Kind, string Text)? Leaf(View view)
        {
            switch (view)
            {
                case Label l: return ("label", Clean(LabelText(l)));
                case Button b: return ("button", "[" + (string.IsNullOrEmpty(b.Text) ? ImageName(b.ImageSource) : Clean(b.Text)) + "]" + Off(b));
                case ImageButton ib: return ("imagebutton", "[" + ImageName(ib.Source) + "]" + Off(ib));
                case SearchBar sb: return ("search", FieldText(sb, sb.Placeholder) + Off(sb));
                case Entry en: return ("entry", FieldText(en, en.Placeholder) + Off(en));
                case Picker p: return ("picker", PickerText(p) + Off(p));
                case Switch s: return ("switch", (s.IsToggled ? "on" : "off") + Off(s));
                case RadioButton r: return ("radio", (r.IsChecked ? "(o) " : "( ) ") + Clean(r.Content as string ?? r.Value?.ToString()) + Off(r));
            }
            return null;
        }

        private void Walk(Writer w, Element element)
        {
            if (element == null || element is VisualElement ve && !ve.IsVisible)
                return;
            if (element is ListView list) { RenderList(w, list); return; }
            if (element is View view)
            {
                var leaf = Leaf(view);
                if (leaf != null)
                {
                    var (kind, text) = leaf.Value;
                    // Empty labels are not listed.
                    if (!string.IsNullOrEmpty(text))
                        w.Add(kind, view, text);
                    return;
                }
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                Walk(w, child);
        }

        /// <summary>One line for a row: its texts, with interactive controls numbered inline.</summary>
        private string RowText(Writer w, Element element)
        {
            var parts = new List<string>();
            void Collect(Element e)
            {
                if (e == null || e is VisualElement v && !v.IsVisible)
                    return;
                if (e is View view)
                {
                    var leaf = Leaf(view);
                    if (leaf != null)
                    {
                        var (kind, text) = leaf.Value;
                        if (!(view is Label))
                        {
                            var item = w.Add(kind, view, text, line: false);
                            parts.Add(item.Number + " " + kind + " " + text);
                        }
                        else if (!string.IsNullOrEmpty(text))
                            parts.Add(text);
                        return;
                    }
                }
                foreach (var child in ((IElementController)e).LogicalChildren)
                    Collect(child);
            }
            Collect(element);
            return string.Join(" | ", parts);
        }

        private ListState StateFor(ListView list, int count)
        {
            var state = _lists.GetOrCreateValue(list);
            if (!ReferenceEquals(state.Source, list.ItemsSource))
            {
                state.Source = list.ItemsSource;
                state.Start = 0;
            }
            state.Count = count;
            if (state.Start >= count)
                state.Start = Math.Max(0, count - RowsPerScreen);
            return state;
        }

        private void RenderList(Writer w, ListView list)
        {
            var rows = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            var state = StateFor(list, rows.Count);
            int end = Math.Min(rows.Count, state.Start + RowsPerScreen);
            var listItem = w.Add("list", list, rows.Count == 0 ? "(empty)" :
                rows.Count + " rows" + (state.Start > 0 || end < rows.Count ? ", showing " + (state.Start + 1) + "-" + end : "") + Off(list));

            var shown = new List<(object, Cell)>();
            for (int r = state.Start; r < end; r++)
            {
                var cell = rows[r];
                // Every list of the app has a ViewCell template.
                var view = ((ViewCell)cell).View;
                if (view != null && !view.IsVisible)
                    continue;
                var item = w.Add("row", cell, "", line: false);
                item.List = list;
                item.Index = r;
                bool selected = list.SelectedItem != null && Equals(list.SelectedItem, cell.BindingContext);
                w.Line("  " + item.Number + " row" + (selected ? "*" : "") + ": " + RowText(w, view) + (cell.IsEnabled ? "" : " (off)"));
                shown.Add((cell.BindingContext, cell));
            }
            if (end < rows.Count)
                w.Line("  (" + (rows.Count - end) + " more: scroll " + listItem.Number + ")");

            // A device raises ItemAppearing/ItemDisappearing as rows enter and leave the screen.
            foreach (var (it, c) in state.Shown.Where(s => !shown.Any(n => Equals(n.Item1, s.Item) && n.Item2 == s.Cell)).ToList())
                list.SendCellDisappearing(c);
            var fresh = shown.Where(n => !state.Shown.Any(s => Equals(s.Item, n.Item1) && s.Cell == n.Item2)).ToList();
            state.Shown.Clear();
            state.Shown.AddRange(shown);
            foreach (var (_, c) in fresh)
            {
                _firedAppearing = true;
                list.SendCellAppearing(c);
            }
        }
    }
}

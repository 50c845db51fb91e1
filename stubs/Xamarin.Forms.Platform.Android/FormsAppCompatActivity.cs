// Part of the stand-in for Xamarin.Forms' Android platform: FormsAppCompatActivity, the activity
// that hosts a Forms Application. Forms core never sends Appearing/Disappearing itself; this
// class does, whenever the visible chain of pages changes, and hands Forms' dialog requests to
// the host's IHostPresenter.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Android.Views;
using AndroidX.AppCompat.App;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : AppCompatActivity
    {
        private static bool s_dialogsSubscribed;
        private static readonly object s_dialogSubscriber = new object();

        private readonly HashSet<Page> _watched = new HashSet<Page>();
        private IReadOnlyList<Page> _chain = Array.Empty<Page>();
        private bool _refreshPosted;
        private readonly ConditionalWeakTable<VisualElement, object> _focusHooked = new ConditionalWeakTable<VisualElement, object>();
        private VisualElement _focused;

        /// <summary>Layout resource ids the head sets (no layouts exist on this host).</summary>
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        /// <summary>The host's screen. Set it before PerformCreate so no dialog is missed.</summary>
        public static IHostPresenter Presenter { get; set; }

        /// <summary>The application passed to LoadApplication.</summary>
        public Application Application { get; private set; }

        /// <summary>The pages shown now, outermost first: the top modal page or MainPage, then for
        /// each NavigationPage / TabbedPage (any MultiPage) its CurrentPage.</summary>
        public IReadOnlyList<Page> VisibleChain => _chain;

        /// <summary>The innermost visible page (what the user looks at).</summary>
        public Page VisiblePage => _chain.Count > 0 ? _chain[_chain.Count - 1] : null;

        protected void LoadApplication(Application application)
        {
            if (application == null) throw new ArgumentNullException(nameof(application));
            if (!Forms.IsInitialized) throw new InvalidOperationException("call Forms.Init() before LoadApplication()");
            SubscribeDialogs();

            Application = application;
            Application.SetCurrentApplication(application);
            application.PropertyChanged += OnApplicationPropertyChanged;
            application.ModalPushed += OnModalChanged;
            application.ModalPopped += OnModalChanged;

            UiThread.Main.Post(application.SendStart);
            ScheduleRefresh();
        }

        /// <summary>Back: to the top modal page or MainPage (a NavigationPage pops). An unhandled
        /// Back closes the top modal page; otherwise nothing else happens on this host.</summary>
        public override void OnBackPressed()
        {
            var app = Application;
            if (app == null)
                return;
            var modals = app.NavigationProxy.ModalStack;
            var target = modals.Count > 0 ? modals[modals.Count - 1] : app.MainPage;
            if (target == null || target.SendBackButtonPressed())
                return;
            if (modals.Count > 0)
                _ = app.NavigationProxy.PopModalAsync();
        }

        /// <summary>Keys go to the focused text field, as to a native EditText: a scanner's
        /// whole-string event (KeyCode Unknown with Characters) is inserted at the end, Enter (key
        /// up) completes the field. Others are not handled.</summary>
        public override bool DispatchKeyEvent(KeyEvent e)
        {
            if (e == null || !(_focused is InputView input) || !input.IsEnabled || !(input is Entry || input is SearchBar))
                return base.DispatchKeyEvent(e);
            if (e.Action == KeyEventActions.Multiple && e.KeyCode == Keycode.Unknown && e.Characters != null)
            {
                var property = input is SearchBar ? SearchBar.TextProperty : Entry.TextProperty;
                ((IElementController)input).SetValueFromRenderer(property, (input.Text ?? "") + e.Characters);
            }
            else if (e.KeyCode == Keycode.Enter)
            {
                if (e.Action == KeyEventActions.Up)
                {
                    if (input is Entry entry) ((IEntryController)entry).SendCompleted();
                    else ((ISearchBarController)input).OnSearchButtonPressed();
                }
            }
            else
                return base.DispatchKeyEvent(e);
            return true;
        }

        /// <summary>Recomputes the visible chain now (normally done on the UI thread after each
        /// navigation change) and sends Disappearing/Appearing for the pages that left/entered it.</summary>
        public void RefreshVisibleChain()
        {
            _refreshPosted = false;
            var app = Application;
            var chain = app == null || Application.Current != app ? new List<Page>() : ComputeChain(app);
            if (chain.SequenceEqual(_chain))
                return;
            var old = _chain;
            _chain = chain;
            Watch(chain);
            if (_focused != null && (chain.Count == 0 || !IsInside(_focused, chain[chain.Count - 1])))
                ClearFocus();
            foreach (var page in old.Reverse().Where(p => !chain.Contains(p)))
                page.SendDisappearing();
            foreach (var page in chain.Where(p => !old.Contains(p)))
            {
                // The page now has its "renderer": Forms releases what it held back until then
                // (e.g. DisplayAlert called before the page was shown).
                page.IsPlatformEnabled = true;
                HookFocus(page);
                page.SendAppearing();
            }
            Presenter?.ScreenChanged();
        }

        private static List<Page> ComputeChain(Application app)
        {
            var chain = new List<Page>();
            var modals = app.NavigationProxy.ModalStack;
            var page = modals.Count > 0 ? modals[modals.Count - 1] : app.MainPage;
            while (page != null && !chain.Contains(page))
            {
                chain.Add(page);
                page = page switch
                {
                    NavigationPage nav => nav.CurrentPage,
                    MultiPage<Page> multi => multi.CurrentPage,
                    _ => null,
                };
            }
            return chain;
        }

        private void Watch(IReadOnlyList<Page> chain)
        {
            foreach (var page in _watched.Where(p => !chain.Contains(p)).ToList())
            {
                page.PropertyChanged -= OnPagePropertyChanged;
                if (page is INavigationPageController navigation)
                    navigation.PopRequested -= OnPopRequested;
                _watched.Remove(page);
            }
            foreach (var page in chain)
                if (_watched.Add(page))
                {
                    page.PropertyChanged += OnPagePropertyChanged;
                    if (page is INavigationPageController navigation)
                        navigation.PopRequested += OnPopRequested;
                }
        }

        // As the Android renderer does, a page leaves the navigation stack only once the pop has
        // been drawn: later in the UI queue, not during the PopAsync call.
        private void OnPopRequested(object sender, NavigationRequestedEventArgs args)
        {
            var drawn = new System.Threading.Tasks.TaskCompletionSource<bool>();
            UiThread.Main.Post(() => drawn.SetResult(true));
            args.Task = drawn.Task;
        }

        /// <summary>Gives the element input focus, as a touch would (Unfocused on the previous one,
        /// then Focused). Also what VisualElement.Focus() does for elements on a shown page.</summary>
        public bool SetFocus(VisualElement element)
        {
            if (element == null) throw new ArgumentNullException(nameof(element));
            if (_focused == element && element.IsFocused)
                return true;
            if (!element.IsEnabled || !element.IsVisible)
                return false;
            ClearFocus();
            _focused = element;
            ((IElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            return true;
        }

        /// <summary>Takes the focus away (Unfocused).</summary>
        private void ClearFocus()
        {
            var old = _focused;
            _focused = null;
            if (old != null && old.IsFocused)
                ((IElementController)old).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
        }

        private static bool IsInside(Element element, Page page)
        {
            for (var e = element; e != null; e = e.Parent)
                if (e == page)
                    return true;
            return false;
        }

        // What a renderer does: answer Focus()/Unfocus() of the page's elements.
        private void HookFocus(Page page)
        {
            if (_focusHooked.TryGetValue(page, out _))
                return;
            _focusHooked.Add(page, null);
            page.DescendantAdded += (s, e) => { if (e.Element is VisualElement v) HookElement(v); };
            foreach (var v in page.Descendants().OfType<VisualElement>())
                HookElement(v);
        }

        private void HookElement(VisualElement element)
        {
            if (element is Page || _focusHooked.TryGetValue(element, out _))
                return;
            _focusHooked.Add(element, null);
            element.FocusChangeRequested += (s, args) =>
            {
                if (args.Focus)
                    args.Result = SetFocus(element);
                else
                {
                    if (_focused == element)
                        ClearFocus();
                    args.Result = true;
                }
            };
        }

        private void OnPagePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(NavigationPage.CurrentPage))
                ScheduleRefresh();
        }

        private void OnApplicationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Application.MainPage))
                ScheduleRefresh();
        }

        private void OnModalChanged(object sender, EventArgs e) => ScheduleRefresh();

        private void ScheduleRefresh()
        {
            if (_refreshPosted)
                return;
            _refreshPosted = true;
            UiThread.Main.Post(RefreshVisibleChain);
        }

        private static void SubscribeDialogs()
        {
            if (s_dialogsSubscribed)
                return;
            s_dialogsSubscribed = true;
            MessagingCenter.Subscribe<Page, AlertArguments>(s_dialogSubscriber, Page.AlertSignalName,
                (page, args) => Present(p => p.ShowAlert(args)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(s_dialogSubscriber, Page.ActionSheetSignalName,
                (page, args) => Present(p => p.ShowActionSheet(args)));
            MessagingCenter.Subscribe<Page, PromptArguments>(s_dialogSubscriber, Page.PromptSignalName,
                (page, args) => Present(p => p.ShowPrompt(args)));
        }

        private static void Present(Action<IHostPresenter> show)
        {
            var presenter = Presenter;
            if (presenter == null)
            {
                Console.Error.WriteLine("[host] a dialog was requested but no presenter is set; it stays unanswered");
                return;
            }
            if (UiThread.Main.IsCurrent)
                show(presenter);
            else
                UiThread.Main.Post(() => show(presenter));
        }
    }
}

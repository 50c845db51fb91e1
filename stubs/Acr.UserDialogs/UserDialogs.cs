// Stand-in for the Acr.UserDialogs package, which the registry does not serve: UserDialogs with the
// calls SelveVik makes. Dialogs go to Xamarin.Forms' own DisplayAlert / DisplayActionSheet /
// DisplayPromptAsync on the visible page, so whatever renders Forms shows and answers them. Toasts
// and the loading text have no Forms dialog: they go out as MessagingCenter messages (ToastMessage,
// LoadingMessage) for the renderer to show.
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    public class UserDialogs
    {
        /// <summary>
        /// MessagingCenter message sent by <see cref="Toast"/>: sender type <c>object</c> (the
        /// <see cref="Instance"/>), argument the toast text. Subscribe with
        /// <c>MessagingCenter.Subscribe&lt;object, string&gt;(me, UserDialogs.ToastMessage, ...)</c>.
        /// Position and colours are in <see cref="ToastConfig"/>'s static defaults.
        /// </summary>
        public const string ToastMessage = "Acr.UserDialogs.Toast";

        /// <summary>
        /// MessagingCenter message sent by <see cref="ShowLoading"/> and <see cref="HideLoading"/>:
        /// sender type <c>object</c>, argument the loading text while shown ("" when shown without
        /// text) and <c>null</c> when hidden.
        /// </summary>
        public const string LoadingMessage = "Acr.UserDialogs.Loading";

        public static UserDialogs Instance { get; } = new UserDialogs();

        UserDialogs() { }

        /// <summary>The Android head's start-up call. Dialogs here need no activity.</summary>
        public static void Init(object activity) { }

        /// <summary>One-button alert; returns at once.</summary>
        public void Alert(string message, string title = null, string okText = null)
        {
            _ = AlertAsync(message, title, okText);
        }

        /// <summary>One-button alert; completes when it is dismissed.</summary>
        public Task AlertAsync(string message, string title = null, string okText = null)
            => OnMainThread(async page =>
            {
                await page.DisplayAlert(title, message, okText ?? "OK");
                return true;
            });

        /// <summary>Two-button alert; true when the OK button was chosen.</summary>
        public Task<bool> ConfirmAsync(ConfirmConfig config)
            => OnMainThread(page => page.DisplayAlert(config.Title, config.Message, config.OkText ?? "OK", config.CancelText ?? "Cancel"));

        /// <summary>
        /// Text prompt. Forms' prompt cannot check the text while it is typed, so
        /// <see cref="PromptConfig.OnTextChanged"/> sees the text when OK is chosen; if it marks the
        /// text invalid (the OK button would have been disabled), the prompt is shown again with
        /// that text.
        /// </summary>
        public Task<PromptResult> PromptAsync(PromptConfig config)
            => OnMainThread(async page =>
            {
                string initial = "";
                while (true)
                {
                    string text = await page.DisplayPromptAsync(
                        config.Title,
                        config.Message,
                        config.OkText ?? "OK",
                        config.CancelText ?? "Cancel",
                        config.Placeholder,
                        config.MaxLength ?? -1,
                        Keyboard.Default,
                        initial);
                    if (text == null)
                        return new PromptResult(false, null);
                    if (config.OnTextChanged == null)
                        return new PromptResult(true, text);
                    var args = new PromptTextChangedArgs { Value = text };
                    config.OnTextChanged(args);
                    if (args.IsValid)
                        return new PromptResult(true, args.Value);
                    initial = args.Value ?? "";
                }
            });

        /// <summary>
        /// Shows the action sheet and returns at once; the chosen option's action (or the cancel
        /// action) runs on the main thread once the user chooses.
        /// </summary>
        public void ActionSheet(ActionSheetConfig config)
        {
            var options = config.Options?.ToList() ?? new System.Collections.Generic.List<ActionSheetOption>();
            var cancel = config.Cancel;
            _ = OnMainThread(async page =>
            {
                string chosen = await page.DisplayActionSheet(
                    config.Title, cancel?.Text, null, options.Select(o => o.Text ?? "").ToArray());
                ActionSheetOption option = null;
                if (chosen != null && (cancel == null || chosen != cancel.Text))
                    option = options.FirstOrDefault(o => (o.Text ?? "") == chosen);
                if (option == null)
                    option = cancel;
                option?.Action?.Invoke();
                return true;
            });
        }

        /// <summary>Sends <see cref="ToastMessage"/> with the text.</summary>
        public void Toast(string message, TimeSpan? dismissTimer = null)
        {
            MessagingCenter.Send<object, string>(Instance, ToastMessage, message);
        }

        /// <summary>Sends <see cref="LoadingMessage"/> with the text ("" for none).</summary>
        public void ShowLoading(string title = null)
        {
            MessagingCenter.Send<object, string>(Instance, LoadingMessage, title ?? "");
        }

        /// <summary>Sends <see cref="LoadingMessage"/> with null.</summary>
        public void HideLoading()
        {
            MessagingCenter.Send<object, string>(Instance, LoadingMessage, null);
        }

        /// <summary>
        /// Runs <paramref name="show"/> on the main thread against the visible page and hands its
        /// result (or failure) back to the caller.
        /// </summary>
        static Task<T> OnMainThread<T>(Func<Page, Task<T>> show)
        {
            var tcs = new TaskCompletionSource<T>();
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    var page = CurrentPage()
                        ?? throw new InvalidOperationException("Acr.UserDialogs stand-in: there is no page to show the dialog on (Application.Current.MainPage is not set).");
                    tcs.TrySetResult(await show(page));
                }
                catch (Exception e)
                {
                    tcs.TrySetException(e);
                }
            });
            return tcs.Task;
        }

        /// <summary>
        /// The visible page: the top modal page, else the main page, then down through each
        /// NavigationPage / MultiPage (TabbedPage) to the page shown.
        /// </summary>
        static Page CurrentPage()
        {
            Page page = Application.Current?.MainPage;
            if (page == null)
                return null;
            var modals = page.Navigation.ModalStack;
            if (modals.Count > 0 && modals[modals.Count - 1] != null)
                page = modals[modals.Count - 1];
            while (true)
            {
                Page next = null;
                if (page is NavigationPage navigationPage)
                    next = navigationPage.CurrentPage;
                else if (page is MultiPage<Page> multiPage)
                    next = multiPage.CurrentPage;
                if (next == null || next == page)
                    return page;
                page = next;
            }
        }
    }
}

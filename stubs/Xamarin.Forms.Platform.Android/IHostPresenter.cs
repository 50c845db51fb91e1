// Part of the stand-in for Xamarin.Forms' Android platform: the hook through which the host
// (console screen, tests) shows what a device would draw. Forms' own dialog requests
// (Page.DisplayAlert / DisplayActionSheet / DisplayPromptAsync) arrive here; the presenter
// answers one by calling the arguments' SetResult on the UI thread.
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public interface IHostPresenter
    {
        /// <summary>An alert: answer with args.SetResult(true) for Accept, false for Cancel.</summary>
        void ShowAlert(AlertArguments args);

        /// <summary>An action sheet: answer with args.SetResult(buttonText), Cancel/Destruction text or null.</summary>
        void ShowActionSheet(ActionSheetArguments args);

        /// <summary>A prompt: answer with args.SetResult(text), or null for Cancel.</summary>
        void ShowPrompt(PromptArguments args);

        /// <summary>The visible page chain changed (after Appearing/Disappearing were sent).</summary>
        void ScreenChanged();
    }
}

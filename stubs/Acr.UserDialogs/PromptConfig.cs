// Stand-in for the Acr.UserDialogs package, which the registry does not serve: the prompt settings
// and result of UserDialogs.PromptAsync (shown through Page.DisplayPromptAsync).
using System;

namespace Acr.UserDialogs
{
    public class PromptConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; }
        public string CancelText { get; set; }
        public string Placeholder { get; set; }
        /// <summary>Longest text allowed; null for no limit.</summary>
        public int? MaxLength { get; set; }
        public InputType InputType { get; set; } = InputType.Default;
        /// <summary>
        /// Checks the text: setting <see cref="PromptTextChangedArgs.IsValid"/> to false keeps the
        /// prompt open. Called with the text the user confirmed.
        /// </summary>
        public Action<PromptTextChangedArgs> OnTextChanged { get; set; }
    }

    public class PromptTextChangedArgs
    {
        public string Value { get; internal set; }
        public bool IsValid { get; set; } = true;
    }

    public class PromptResult
    {
        public PromptResult(bool ok, string text)
        {
            Ok = ok;
            Text = text;
        }

        /// <summary>True when OK was chosen.</summary>
        public bool Ok { get; }
        /// <summary>The text entered; null when cancelled.</summary>
        public string Text { get; }
    }

    public enum InputType
    {
        Default,
    }
}

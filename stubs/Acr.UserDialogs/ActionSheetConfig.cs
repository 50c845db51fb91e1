// Stand-in for the Acr.UserDialogs package, which the registry does not serve: the action sheet
// settings SelveVik builds (options, cancel button, title), shown by UserDialogs.ActionSheet
// through Xamarin.Forms' Page.DisplayActionSheet.
using System;
using System.Collections.Generic;

namespace Acr.UserDialogs
{
    public class ActionSheetConfig
    {
        public IList<ActionSheetOption> Options { get; set; } = new List<ActionSheetOption>();

        internal string Title { get; private set; }

        internal ActionSheetOption Cancel { get; private set; }

        public ActionSheetConfig SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public ActionSheetConfig SetCancel(string text = null, Action action = null, string icon = null)
        {
            Cancel = new ActionSheetOption(text ?? "Cancel", action, icon);
            return this;
        }
    }

    public class ActionSheetOption
    {
        public ActionSheetOption(string text, Action action = null, string icon = null)
        {
            Text = text;
            Action = action;
        }

        internal string Text { get; }

        internal Action Action { get; }
    }
}

// Stand-in for the Acr.UserDialogs package, which the registry does not serve: the confirm
// settings SelveVik passes to UserDialogs.ConfirmAsync (shown through Page.DisplayAlert).
namespace Acr.UserDialogs
{
    public class ConfirmConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; }
        public string CancelText { get; set; }
    }
}

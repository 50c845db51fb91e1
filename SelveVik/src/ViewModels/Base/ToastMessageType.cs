namespace SelveVik.ViewModels.Base
{
    public enum ToastMessageType
    {
        Success = 0,
        Error = 1,
    }
}

namespace SelveVik.Commons.Constants
{
    /// <summary>
    /// MessagingCenter message names shared with the Android head.
    /// </summary>
    public static class MessageCenters
    {
        /// <summary>
        /// Sent by MainActivity (sender object, no argument) when the hardware Enter key is released.
        /// </summary>
        public const string MessagingCallback_PressedButton_Enter = "MessagingCallback_PressedButton_Enter";
    }
}

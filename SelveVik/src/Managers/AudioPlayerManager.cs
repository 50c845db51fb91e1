namespace SelveVik.Managers
{
    /// <summary>
    /// The app's sounds: an alert sound for errors, warnings and toasts, a notification sound for
    /// a new document or another user joining a document. The head has no sound output (the
    /// device's audio plugin is not available), so they play nothing.
    /// </summary>
    public static class AudioPlayerManager
    {
        public static void Play()
        {
        }

        public static void PlayNotification()
        {
        }
    }
}

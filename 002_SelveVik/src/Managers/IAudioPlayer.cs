namespace SelveVik.Managers
{
    /// <summary>
    /// Platform sound output, registered by the head in Xamarin.Forms' DependencyService.
    /// </summary>
    public interface IAudioPlayer
    {
        /// <summary>
        /// Alert sound: errors, warnings and toasts.
        /// </summary>
        void Play();

        /// <summary>
        /// Notification sound: a new document or another user joining a document.
        /// </summary>
        void PlayNotification();
    }
}

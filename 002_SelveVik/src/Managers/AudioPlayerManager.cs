using Xamarin.Forms;

namespace SelveVik.Managers
{
    /// <summary>
    /// Plays the app's sounds through the IAudioPlayer the head registered in DependencyService;
    /// with none registered the app stays silent. Forms must be initialised (Forms.Init) first.
    /// </summary>
    public static class AudioPlayerManager
    {
        public static void Play()
        {
            DependencyService.Get<IAudioPlayer>()?.Play();
        }

        public static void PlayNotification()
        {
            DependencyService.Get<IAudioPlayer>()?.PlayNotification();
        }
    }
}

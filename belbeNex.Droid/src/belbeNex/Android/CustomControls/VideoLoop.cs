using Android.Media;

namespace belbeNex.Android.CustomControls
{
    /// <summary>
    /// Class for prepared mediaplayer end reached
    /// </summary>
    public class VideoLoop : Java.Lang.Object, MediaPlayer.IOnPreparedListener
    {
        /// <summary>
        /// Loop
        /// </summary>
        /// <param name="mp">mediaplayer</param>
        public void OnPrepared(MediaPlayer mp)
        {
            // Set once the player is prepared so playback restarts on reaching the end.
            mp.Looping = true;
        }
    }
}

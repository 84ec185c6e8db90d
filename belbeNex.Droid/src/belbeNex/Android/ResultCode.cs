using Android.App;

namespace belbeNex.Android
{
    /// <summary>
    /// The app's own activity results, after Android's Ok and Canceled.
    /// </summary>
    public static class ResultCode
    {
        public const Result BackButtonClicked = Result.FirstUser;
        public const Result LogoutApp = Result.FirstUser + 1;
    }
}

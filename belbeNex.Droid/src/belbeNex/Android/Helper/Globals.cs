/*
 * Holds the log tag shared by the app's Log calls.
 */
namespace belbeNex.Android.Helper
{
    public class Globals
    {
        public const string LogTAG = "ixveria App";
    }
}

/*
 * Looks up a string resource by id through the application context, so no Activity is needed.
 */
using Android.App;

namespace belbeNex.Android.Helper
{
    public static class LocalizationHelper
    {
        public static string GetLocalizedText(int id)
        {
            return Application.Context.Resources.GetString(id);
        }
    }
}

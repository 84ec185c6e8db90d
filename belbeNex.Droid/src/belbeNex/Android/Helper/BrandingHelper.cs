/*
 * Returns an empty branding name on every call.
 */
namespace belbeNex.Android.Helper
{
    public static class BrandingHelper
    {
        public static string GetBrandingName()
        {
            return string.Empty;
        }
    }
}

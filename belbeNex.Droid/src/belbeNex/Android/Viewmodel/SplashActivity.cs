/*
 * Launcher activity that opens Login every time it resumes; NoHistory keeps it off the back stack,
 * so Back from Login does not return here.
 */
using Android.App;
using Android.OS;
using Android.Content;

namespace belbeNex.Android.Viewmodel
{
    [Activity(Theme ="@style/MyTheme.Splash", MainLauncher = true, NoHistory = true)]
    public class SplashActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        protected override void OnResume()
        {
            base.OnResume();
            StartActivity(new Intent(Application.Context, typeof(Login)));
        }
    }

}

/*
 * Base activity for the setup screens that tracks whether the screen is in the foreground and
 * shows themed error dialogs only then. IsActive is true from construction and after each resume,
 * and false after a pause or stop. Callbacks that arrive in the background therefore skip their
 * dialogs instead of showing them on a hidden screen.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace belbeNex.Android.Viewmodel.AddConnectDevice
{
    public class BaseActivity : Activity
    {
        public bool IsActive { get; set; }

        public BaseActivity()
        {
            IsActive = true;
        }

        protected override void OnResume()
        {
            IsActive = true;
            base.OnResume();
        }

        protected override void OnPause()
        {
            IsActive = false;
            base.OnPause();
        }

        protected override void OnStop()
        {
            IsActive = false;
            base.OnStop();
        }

        public void ShowErrorMessage(string title, string message)
        {
            ShowErrorMessage(title, message, this);
        }

        /// <summary>
        /// The given context is the base of the themed dialog; the OK button only closes it.
        /// </summary>
        public void ShowErrorMessage(string title, string message, Context context)
        {
            if (!IsActive)
            {
                return;
            }

            new AlertDialog.Builder(new ContextThemeWrapper(context, Resource.Style.MyAlertDialogStyle))
                .SetMessage(message)
                .SetTitle(title)
                .SetCancelable(true)
                .SetNeutralButton(Resource.String.ok, AlertBoxCancelClicked)
                .Show();

        }

        private void AlertBoxCancelClicked(object sender, DialogClickEventArgs e)
        {
        }
    }
}

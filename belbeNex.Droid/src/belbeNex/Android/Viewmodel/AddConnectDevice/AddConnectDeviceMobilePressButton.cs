using Android.App;
using Android.OS;
using Android.Content;
using Android.Widget;

namespace belbeNex.Android.Viewmodel.AddConnectDevice
{
    /// <summary>
    /// Tells the user to press the device's button so it comes online over mobile data, then
    /// waits for it on the long wait screen.
    /// </summary>
    [Activity(Label = "ixveria")]
    public class AddConnectDeviceMobilePressButton : BaseActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.AddConnectDeviceMobilePressButton);

            FindViewById<Button>(Resource.Id.btn_Continue).Click += (sender, e) => StartActivity(new Intent(this, typeof(AddConnectDeviceWaitLongForDevice)));
        }
    }
}

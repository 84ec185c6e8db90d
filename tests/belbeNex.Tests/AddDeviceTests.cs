using Xunit;
using static belbeNex.Tests.AppFixture;

namespace belbeNex.Tests
{
    public class AddDeviceTests
    {
        [Fact]
        public void AccessPointProvisioningToRegistered()
        {
            LoggedIn();
            Do("link " + PortalFixture.Url + "app/AddConnectDevice.aspx", "tap btn_EnterSerialManual", "type serial_number_1_text 9312348", "tap enterSerialContinueButton");
            Shows("== AddConnectDeviceChooseWifi");
            Shows("[0] Home");
            Do("tap wifiListView 0", "type wifiPasswordText secret123", "tap btn_Continue");
            Shows("== AddConnectDeviceWaitForDevice");
            Shows("Device 9312348 was set up successfully", 60000);
        }
    }
}

using System.Net.Http.Json;
using Android.StandIn;
using Xunit;
using static belbeNex.Tests.AppFixture;

namespace belbeNex.Tests
{
    /// <summary>
    /// The add-device flow from the portal's add-device page to the device registered.
    /// </summary>
    public class AddDeviceTests
    {
        /// <summary>
        /// Opens the add-device page from the portal's web view and types the serial by hand
        /// instead of scanning it.
        /// </summary>
        static void EnterSerial(string serial)
        {
            Do(Link("AddConnectDevice.aspx"));
            Shows("== AddConnectDeviceStart");
            Do("tap btn_EnterSerialManual", "type serial_number_1_text " + serial, "tap enterSerialContinueButton");
        }

        /// <summary>
        /// Waits until the scan list shows Home at position 0 before selecting it, so the tap
        /// cannot land on another network.
        /// </summary>
        static void ChooseHomeWifi()
        {
            Shows("[0] Home");
            Do("tap wifiListView 0", "type wifiPasswordText secret123");
        }

        [Fact]
        public void InvalidSerialIsRefused()
        {
            LoggedIn();
            EnterSerial("1234567");
            Shows("dialog: Invalid serial number | This serial number is not known.");
            Do("dialog OK");
            Shows("== AddConnectEnterSerialManual");
        }

        [Fact]
        public void ScannedQrCodeLeadsOnToChooseWifi()
        {
            LoggedIn();
            Do(Link("AddConnectDevice.aspx"), "tap btn_ScanQrCode");
            Shows("camera: open");
            Do("scan {\nAD9312347\n}");
            Shows("== AddConnectDeviceChooseWifi");
            // The scanned payload has braces, line breaks and an AD prefix around the serial; the
            // service keeps only the digits 9312347.
            Assert.Equal("9312347", belbeNex.Services.SetupIxveRiaDeviceService.FullDeviceSerialNumber);
            // The SSID is kept with quotes, as Android reports the SSID of the current network.
            Assert.Equal("\"Home\"", belbeNex.Services.SetupIxveRiaDeviceService.OriginalWifiSsid);
        }

        [Fact]
        public void AccessPointProvisioningToRegistered()
        {
            LoggedIn();
            EnterSerial("9312349");
            Shows("[1] Cafe (5GHz)");
            Do("tap btn_Continue");
            // Continuing without a chosen network is refused and keeps the user on the same
            // screen.
            Shows("dialog: Error | Please choose your Wi-Fi network.");
            Do("dialog OK");
            ChooseHomeWifi();
            Do("tap btn_Continue");
            Shows("== AddConnectDeviceWaitForDevice");
            Shows("textView1 (TextView): Press the button on the gateway.");
            // The success text needs the device to be found by serial and owned by the logged-in
            // account. The device becomes the owner's when it comes online with a pending owner.
            Shows("Device 9312349 was set up successfully", 60000);
            // The phone went back to its own network after sending the settings.
            Shows("wifi: Home");
        }

        [Fact]
        public void JoiningANewWepNetworkWithWifiSwitchedOff()
        {
            Start("Home:WPA2:secret123;Old:WEP:abcde");
            var wifi = global::Android.Net.Wifi.WifiManager.Instance;
            var old = wifi.ScanResults.Single(n => n.Ssid == "Old");
            var manager = Phone.Run(() => new belbeNex.Android.Services.IxveRiaWifiManager(Phone.AppContext));
            // With Wi-Fi switched off, adding the network must turn Wi-Fi back on before the phone
            // can join it.
            wifi.SetWifiEnabled(false);

            Assert.True(manager.AddNetworkAndActivate(old, "abcde"));
            // The join completes asynchronously, so the test polls instead of checking right after
            // the call.
            Assert.True(Phone.WaitUntil(() => wifi.Connected == "Old"));
            // WEP keeps no WPA key management.
            Assert.Equal("1", new belbeNex.Android.Services.WiFi.ConfigurationSecuritiesV8().getWifiConfigurationSecurity(wifi.ConfiguredNetworks.Single(c => c.Ssid == "\"Old\"")));
            manager.Dispose();
        }

        [Fact]
        public void ManualJoinOfTheDeviceNetwork()
        {
            // The device's access point wants a password, so the app cannot join it by itself.
            LoggedIn(null, "Home:WPA2:secret123;ixveria_9312350:WPA2:devicekey");
            EnterSerial("9312350-2");
            ChooseHomeWifi();
            Do("tap btn_Continue");
            Shows("== AddConnectDeviceConnectManualToWiFiNetwork", 60000);
            Shows("Please join the Wi-Fi network ixveria_9312350 in your phone's settings");
            Do("tap btn_Continue");
            // Continuing before the phone is on the device's network gives this error. Only the
            // join with the listed key devicekey lets the flow go on.
            Shows("dialog: Error | Your phone is not on the network ixveria_9312350 yet.");
            Do("dialog OK", "join ixveria_9312350 devicekey", "tap btn_Continue");
            Shows("Device 9312350 was set up successfully", 60000);
        }

        [Fact]
        public void NfcProvisioning()
        {
            LoggedIn();
            EnterSerial("9312351");
            ChooseHomeWifi();
            // Setting this before the Continue tap makes the app take the NFC path instead of the
            // access-point path.
            Environment.SetEnvironmentVariable("BELBENEX_PHONE_NFC", "1");
            Do("tap btn_Continue");
            Shows("textView1 (TextView): Press the gateway button and hold your phone to it.");
            Do("nfc 9312351");
            Shows("Device 9312351 was set up successfully", 60000);
        }

        [Fact]
        public void NfcTagOfAnotherDeviceIsLeftAloneAndTheRightTagStillRegisters()
        {
            LoggedIn();
            EnterSerial("9312352-1");
            ChooseHomeWifi();
            Environment.SetEnvironmentVariable("BELBENEX_PHONE_NFC", "1");
            Do("tap btn_Continue");
            var other = new global::Android.Nfc.Tag("9312346");
            var content = other.Message;
            Assert.True(global::Android.Nfc.NfcAdapter.Touch(other));
            // The tag's serial 9312346 differs from the entered 9312352-1, so the app reports the
            // wrong device and the status stays at state 1.
            Shows("Wrong device! NFC device:9312346 scanned: 9312352-1");
            Shows("installationStatusControl1 (InstallationStatusControl): state 1");
            // The same message object shows that the app did not write to the other device's tag.
            Assert.Same(content, other.Message);
            Do("nfc 9312352");
            Shows("Device 9312352 was set up successfully", 60000);
        }

        [Fact]
        public void MobileDeviceComesOnlineWhileTheAppWaits()
        {
            LoggedIn();
            EnterSerial("6412346");
            Shows("== AddConnectChooseConnectionType");
            Do("tap btndevice_version_yes");
            Shows("== AddConnectDeviceMobilePressButton");
            Do("tap btn_Continue");
            Shows("== AddConnectDeviceWaitLongForDevice");
            PortalFixture.Client().PostAsync("control/online/6412346", null).Result.EnsureSuccessStatusCode();
            Shows("Device 6412346 was set up successfully", 30000);
        }
    }
}

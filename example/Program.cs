using System;
using Android.StandIn;

// The Android host's part: the stand-in phone launches the app's MainLauncher activity and takes
// the device console's commands from standard input.
DeviceConsole.Run(typeof(belbeNex.Android.Viewmodel.SplashActivity).Assembly, Console.In, Console.Out);

// Stand-in for the phone's screen and touch (see README): prints the foreground screen and reads
// commands from standard input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.Views;
using Android.Webkit;
using Android.Widget;

namespace Android.StandIn
{
    public static class DeviceConsole
    {
        public const string Help = "commands: tap ID [POSITION] | type ID TEXT | menu ID | dialog BUTTONTEXT | back | link URL | scan TEXT | nfc SERIAL | signin ACCOUNT | push MESSAGE | join SSID [PASSWORD] | wait SECONDS | quit";

        /// <summary>
        /// Starts the app's MainLauncher activity and runs the console until "quit" or the end of
        /// the input.
        /// </summary>
        public static void Run(Assembly app, TextReader input, TextWriter output)
        {
            output.WriteLine(Help);
            Phone.Launch(app);
            Phone.WaitIdle(800);
            output.Write(Screen());
            string line;
            while ((line = input.ReadLine()) != null && line.Trim() != "quit")
            {
                if (line.Trim().Length == 0)
                {
                    continue;
                }
                try
                {
                    Execute(line.Trim());
                }
                catch (Exception e)
                {
                    output.WriteLine("! " + e.GetBaseException().Message);
                }
                Phone.WaitIdle(800);
                output.Write(Screen());
            }
        }

        public static void Execute(string line)
        {
            var parts = line.Split(' ', 2);
            var argument = parts.Length > 1 ? parts[1] : string.Empty;
            var words = argument.Split(' ');
            switch (parts[0])
            {
                case "tap":
                    Phone.Run(() =>
                    {
                        var view = FindView(words[0]);
                        if (words.Length > 1 && view is AdapterView list)
                        {
                            list.PerformItemClick(int.Parse(words[1]));
                        }
                        else if (words.Length > 1 && view is MikePhil.Charting.Charts.BarChart chart)
                        {
                            chart.HighlightValue(int.Parse(words[1]));
                        }
                        else if (!view.PerformClick())
                        {
                            throw new InvalidOperationException(words[0] + " does not react");
                        }
                    });
                    break;
                case "type":
                    Phone.Run(() => ((TextView)FindView(words[0])).Text = argument.Substring(words[0].Length).Trim());
                    break;
                case "menu":
                    Phone.Run(() =>
                    {
                        var activity = Phone.Stack.Last();
                        activity.OnOptionsItemSelected(activity.OptionsMenu.FindItem(ResourceTable.Id("Id", argument)) ?? throw new InvalidOperationException("no menu item " + argument));
                    });
                    break;
                case "dialog":
                    Phone.Run(() => (Phone.Dialogs.LastOrDefault(d => d.Buttons.Count > 0) ?? throw new InvalidOperationException("no dialog")).Click(argument));
                    break;
                case "back":
                    Phone.Run(() =>
                    {
                        var dialog = Phone.Dialogs.LastOrDefault(d => d.Buttons.Count > 0 && d.Cancelable);
                        if (dialog != null)
                        {
                            dialog.Dismiss();
                            return;
                        }
                        Phone.Stack.Last().OnKeyDown(Keycode.Back, new KeyEvent(KeyEventActions.Down, Keycode.Back));
                    });
                    break;
                case "link":
                    Phone.Run(() => Phone.Stack.Last().ContentView.Descendants().OfType<WebView>().First().FollowLink(argument));
                    break;
                case "scan":
                    Check(ZXing.Mobile.MobileBarcodeScanner.ScanText(argument), "the camera is not open");
                    break;
                case "nfc":
                    Check(Android.Nfc.NfcAdapter.Touch(new Android.Nfc.Tag(argument)), "no screen takes NFC tags now");
                    break;
                case "signin":
                    Check(Xamarin.Auth.SignInPage.SignIn(argument), "no sign-in page is open");
                    break;
                case "push":
                    Android.Gms.Gcm.GcmListenerService.Deliver(argument);
                    break;
                case "join":
                    Check(Android.Net.Wifi.WifiManager.Instance.Join(words[0], words.Length > 1 ? words[1] : string.Empty), "cannot join " + words[0]);
                    break;
                case "wait":
                    Thread.Sleep((int)(double.Parse(argument, System.Globalization.CultureInfo.InvariantCulture) * 1000));
                    break;
                default:
                    throw new InvalidOperationException(Help);
            }
        }

        private static void Check(bool done, string message)
        {
            if (!done)
            {
                throw new InvalidOperationException(message);
            }
        }

        private static View FindView(string idName)
        {
            var id = ResourceTable.Id("Id", idName);
            return Phone.Stack.Last().FindViewById(id) ?? throw new InvalidOperationException("no view " + idName);
        }

        /// <summary>
        /// The foreground screen as text: the activity, its views by id, then what is open above
        /// it.
        /// </summary>
        public static string Screen()
        {
            return Phone.Run(() =>
            {
                var text = new StringBuilder();
                var activity = Phone.Stack.LastOrDefault();
                text.AppendLine(activity == null ? "== (no activity: the app is closed)" : "== " + activity.GetType().Name + " \"" + activity.Title + "\"");
                foreach (var view in Shown(activity?.ContentView).Where(v => v.Id != 0))
                {
                    text.AppendLine("  " + Describe(view));
                }
                foreach (var item in activity?.OptionsMenu?.Items.Where(i => i.IsVisible) ?? new IMenuItem[0])
                {
                    text.AppendLine("  menu " + ResourceTable.Name("Id", item.ItemId) + ": " + item.Title);
                }
                foreach (var dialog in Phone.Dialogs)
                {
                    text.AppendLine("  dialog: " + dialog.Title + " | " + dialog.Message + string.Concat(dialog.Buttons.Select(b => " [" + b.Text + "]")));
                }
                Line(text, "snackbar", Phone.Snackbar);
                foreach (var notification in Phone.Notifications.Values)
                {
                    text.AppendLine("  notification: " + notification.Title + " | " + notification.Text);
                }
                foreach (var url in Phone.OpenedOutside)
                {
                    text.AppendLine("  opened outside the app: " + url);
                }
                Line(text, "camera", ZXing.Mobile.MobileBarcodeScanner.IsScanning ? "open, waiting for a code" : null);
                text.AppendLine("  wifi: " + (Android.Net.Wifi.WifiManager.Instance.Connected ?? "(none)"));
                return text.ToString();
            });
        }

        /// <summary>
        /// The view and those below it, leaving out what is hidden or inside something hidden.
        /// </summary>
        private static IEnumerable<View> Shown(View view)
        {
            if (view == null || view.Visibility != ViewStates.Visible)
            {
                return new View[0];
            }
            return new[] { view }.Concat(view is ViewGroup group ? group.Children.SelectMany(Shown) : new View[0]);
        }

        private static void Line(StringBuilder text, string name, string value)
        {
            if (value != null)
            {
                text.AppendLine("  " + name + ": " + value);
            }
        }

        private static string Describe(View view)
        {
            var line = ResourceTable.Name("Id", view.Id) + " (" + view.GetType().Name + ")" + (view.Enabled ? "" : " disabled");
            switch (view)
            {
                case TextView textView:
                    return line + ": " + textView.Text;
                case ImageView imageView:
                    return line + ": " + ResourceTable.Name("Drawable", imageView.ImageResource);
                case VideoView video:
                    return line + ": " + video.VideoUri + (video.IsPlaying ? " (playing)" : "");
                case WebView web:
                    return line + ": " + web.Url + "\n    page: " + web.PageTitle + " | " + web.PageText + string.Concat(web.Links.Select(l => "\n    link " + l));
                case MikePhil.Charting.Charts.BarChart chart when chart.Data != null:
                    var formatter = chart.AxisLeft.ValueFormatter;
                    var marker = chart.MarkerView?.Descendants().OfType<TextView>().Select(t => t.Text);
                    return line + ": " + chart.Data.DataSet.Label + string.Concat(chart.Data.DataSet.Entries.Select(e => "\n    [" + e.XIndex + "] " + chart.Data.XVals[e.XIndex] + ": " + (formatter?.GetFormattedValue(e.Val, chart.AxisLeft) ?? e.Val.ToString())))
                        + (marker == null ? "" : "\n    marker: " + string.Join(" | ", marker));
                case AdapterView list:
                    return line + string.Concat(list.Rows().Select((row, i) => "\n    [" + i + "] " + string.Join(" ", row.Descendants().OfType<TextView>().Select(t => t.Text))));
            }
            var state = view.GetType().GetProperty("State");
            return state == null ? line : line + ": state " + state.GetValue(view);
        }
    }
}

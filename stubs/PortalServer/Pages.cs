// Stand-in portal server (see Program.cs): the portal's HTML pages that the app's web view shows.
// A page under /app/ without a session redirects to the login page.
using System.Net;

namespace PortalServer;

public static class Pages
{
    public static void Map(WebApplication app, Portal portal)
    {
        app.MapGet("/Login.aspx", () => Page("Login", "<p>Please log in.</p>"));

        app.MapGet("/Terms.aspx", (string lang, string branding) =>
            Page("Terms and conditions", "<p>Terms and conditions of the portal" + (string.IsNullOrEmpty(branding) ? "" : " for " + Html(branding)) + " (" + Html(lang) + ").</p>"));

        app.MapGet("/app/{page}", (string page, HttpContext http) =>
        {
            var account = portal.Session(http);
            if (account == null)
            {
                return Results.Redirect(Api.BaseUrl(http) + "Login.aspx");
            }
            var q = http.Request.Query;
            var app = Api.BaseUrl(http) + "app/";
            // Like the portal's session state, a page without an id shows the device seen last.
            var session = http.Request.Cookies[Portal.SessionCookie];
            if (!Guid.TryParse(q["id"], out var id))
            {
                portal.LastDevice.TryGetValue(session, out id);
            }
            var device = portal.DevicesOf(account).FirstOrDefault(d => d.Id == id);
            if (device != null)
            {
                portal.LastDevice[session] = device.Id;
            }
            switch (page.ToLowerInvariant())
            {
                case "overview.aspx":
                    var rows = string.Concat(portal.DevicesOf(account).Select(d =>
                        "<li>" + Link(app + "DetailsNew.aspx?id=" + d.Id, Html(d.Name)) + " " + Link(app + "Chart.aspx?meterId=" + d.Id + "&type=0", "chart") + "</li>"));
                    return Page("Overview", "<ul>" + rows + "</ul>" + Link(app + "AddConnectDevice.aspx", "Add device") + " "
                        + Link(app + "EventActions.aspx", "Alarms") + " " + Link(app + "Logout.aspx", "Logout"));
                case "detailsnew.aspx":
                    if (device == null)
                    {
                        return Results.NotFound();
                    }
                    return Page(device.Name, "<p>Serial " + device.Serial + (device.Online ? ", online" : ", offline")
                        + (device.SwitchOn.HasValue ? ", switch " + (device.SwitchOn.Value ? "on" : "off") : "")
                        + (device.AdditionalMeterSerialNumber != null ? ", meter " + Html(device.AdditionalMeterSerialNumber) : "") + "</p>"
                        + Link(app + "Chart.aspx?meterId=" + device.Id + "&type=0", "Chart") + " " + Link(app + "Edit.aspx?id=" + device.Id, "Edit") + " "
                        + Link(app + "EventActions.aspx", "Alarms") + " " + Link(app + "Overview.aspx", "Overview"));
                case "edit.aspx":
                    if (device == null)
                    {
                        return Results.NotFound();
                    }
                    // The barcode scanner returns here with the scanned meter serial.
                    if (!string.IsNullOrEmpty(q["barcodevalue"]))
                    {
                        device.AdditionalMeterSerialNumber = q["barcodevalue"];
                    }
                    return Page("Edit " + device.Name, "<p>Meter serial: " + Html(device.AdditionalMeterSerialNumber ?? "none") + "</p>"
                        + Link(app + "ScanBarcode.aspx?url=Edit.aspx&id=" + device.Id, "Scan meter serial") + " " + Link(app + "DetailsNew.aspx?id=" + device.Id, "Back"));
                case "eventactions.aspx":
                    var alarms = string.Concat(account.Alarms.Select((a, i) => "<li>" + Link(app + "EditEventAction.aspx?n=" + i, Html(a.Message)) + "</li>"));
                    return Page("Event actions", "<ul>" + alarms + "</ul>" + Link(app + "Overview.aspx", "Overview"));
                case "editeventaction.aspx":
                    int.TryParse(q["n"], out var n);
                    var alarm = account.Alarms.ElementAtOrDefault(n);
                    return alarm == null ? Results.NotFound() : Page("Event action", "<p>" + Html(alarm.Message) + " (" + alarm.CreationDate + ")</p>" + Link(app + "EventActions.aspx", "Back"));
                case "setupsuccessful.aspx":
                    var installed = portal.DeviceBySerial(q["serial"]);
                    var ok = installed != null && installed.Owner == account.Email;
                    return Page("Setup", "<p>" + (ok ? "Device " + installed.Serial + " was set up successfully." : "Device not set up.") + "</p>" + Link(app + "Overview.aspx", "Overview"));
                case "logout.aspx":
                    portal.Sessions.Remove(http.Request.Cookies[Portal.SessionCookie]);
                    return Results.Redirect(Api.BaseUrl(http) + "Login.aspx");
                case "addconnectdevice.aspx":
                case "chart.aspx":
                case "scanbarcode.aspx":
                    return Page(page, "<p>This page opens in the app.</p>");
            }
            return Results.NotFound();
        });
    }

    static string Html(string text) => WebUtility.HtmlEncode(text ?? string.Empty);

    static string Link(string url, string text) => "<a href=\"" + Html(url) + "\">" + text + "</a>";

    static IResult Page(string title, string body) =>
        Results.Content("<html><head><title>" + Html(title) + "</title></head><body><h1>" + Html(title) + "</h1>" + body + "</body></html>", "text/html");
}

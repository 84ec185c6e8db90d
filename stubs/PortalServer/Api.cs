// Stand-in portal server (see Program.cs): the JSON endpoints the core services call, the device
// access point and the stand-in's own control calls.
using System.Net.Mail;

namespace PortalServer;

public record Credentials(string UserName, string Password);
public record SignUpRequest(string Email, string Password);
public record ResetRequest(string Email);
public record OauthRequest(string Token, string GrantType);
public record PushDeviceRequest(string DeviceId, int DeviceType);
public record RegistrationRequest(string SerialNumber, string TimeZone, int MeterSubType);
public record SwitchRequest(bool SwitchOn);
public record WifiSettings(string Ssid, string Password, string SerialNumber);
public record VirtualMeterRequest(string SerialNumber);

public static class Api
{
    public const int MinimalPasswordLength = 8;

    public static void Map(WebApplication app, Portal portal)
    {
        var unauthorized = Results.StatusCode(401);

        app.MapPost("/api/account/register", (SignUpRequest body) =>
        {
            if (!IsEmail(body.Email))
            {
                return Results.BadRequest("InvalidEmailAddress");
            }
            if (portal.Accounts.ContainsKey(body.Email))
            {
                return Results.BadRequest("EmailAlreadyUsed");
            }
            if ((body.Password ?? string.Empty).Length < MinimalPasswordLength)
            {
                return Results.BadRequest("PasswordTooShort");
            }
            var account = new Account { Email = body.Email, Password = body.Password, ConfirmCode = Guid.NewGuid().ToString("N") };
            portal.Accounts[body.Email] = account;
            portal.Mail(body.Email, "Confirm your account: /account/confirm?email=" + Uri.EscapeDataString(body.Email) + "&code=" + account.ConfirmCode);
            return Results.Ok();
        });

        app.MapGet("/account/confirm", (string email, string code) =>
        {
            if (email == null || !portal.Accounts.TryGetValue(email, out var account) || account.ConfirmCode != code)
            {
                return Results.NotFound();
            }
            account.Confirmed = true;
            return Results.Content("<html><body>Account confirmed.</body></html>", "text/html");
        });

        app.MapPost("/api/account/login", (Credentials body, HttpContext http) =>
        {
            var account = portal.CheckPassword(body.UserName, body.Password);
            if (account == null)
            {
                return unauthorized;
            }
            return Results.Json(new { Access_Token = portal.StartSession(http, account) });
        });

        app.MapPost("/api/account/oauth", (OauthRequest body, HttpContext http) =>
        {
            // The stand-in sign-in page hands out the account itself as its token.
            if ((body.GrantType != "google" && body.GrantType != "facebook") || !IsEmail(body.Token))
            {
                return unauthorized;
            }
            if (!portal.Accounts.TryGetValue(body.Token, out var account))
            {
                portal.Accounts[body.Token] = account = new Account { Email = body.Token, Confirmed = true };
            }
            return Results.Json(new { Access_Token = portal.StartSession(http, account) });
        });

        app.MapPost("/api/account/logout", (HttpContext http) =>
        {
            if (portal.Session(http) == null)
            {
                return unauthorized;
            }
            portal.Sessions.Remove(http.Request.Cookies[Portal.SessionCookie]);
            return Results.Ok();
        });

        app.MapPost("/api/account/resetpassword", (ResetRequest body) =>
        {
            if (body.Email == null || !portal.Accounts.TryGetValue(body.Email, out var account) || account.Password == null)
            {
                return Results.BadRequest("There is no account for this email address.");
            }
            account.Password = Guid.NewGuid().ToString("N").Substring(0, 10);
            portal.Mail(account.Email, "Your new password: " + account.Password);
            return Results.Ok();
        });

        app.MapGet("/api/termsandconditions/{language}", (string language, string branding, HttpContext http) =>
        {
            var account = portal.Basic(http);
            if (account == null)
            {
                return unauthorized;
            }
            var termsUrl = BaseUrl(http) + "Terms.aspx?lang=" + language + "&branding=" + Uri.EscapeDataString(branding ?? string.Empty);
            return Results.Json(new { IsAccepted = account.TermsAccepted, TermsUrl = termsUrl });
        });

        app.MapPost("/api/termsandconditions/accept", (HttpContext http) =>
        {
            var account = portal.Basic(http);
            if (account == null)
            {
                return unauthorized;
            }
            account.TermsAccepted = true;
            return Results.Text("true");
        });

        app.MapGet("/api/devices/serial/{serial}", (string serial, HttpContext http) =>
        {
            if (portal.Session(http) == null)
            {
                return unauthorized;
            }
            var device = portal.DeviceBySerial(serial);
            return device == null ? Results.NotFound() : Results.Json(Portal.ApiDevice(device));
        });

        app.MapGet("/api/devices/{id:guid}/additionalinformation", (Guid id, HttpContext http) =>
        {
            if (portal.Session(http) == null)
            {
                return unauthorized;
            }
            var d = portal.Devices.FirstOrDefault(x => x.Id == id);
            return d == null ? Results.NotFound() : Results.Json(new
            {
                ID = d.Id,
                d.HardwareVersion,
                d.FirmwareVersion,
                d.AdditionalMeterSerialNumber,
                d.NetworkConnection,
                NetworkConnectionRSSI = d.Online ? -60 : (int?)null,
            });
        });

        app.MapPost("/api/devices/{id:guid}/switch", (Guid id, SwitchRequest body, HttpContext http) =>
        {
            var account = portal.Basic(http);
            if (account == null)
            {
                return unauthorized;
            }
            var device = portal.DevicesOf(account).FirstOrDefault(d => d.Id == id);
            if (device == null || !device.Switchable)
            {
                return Results.NotFound();
            }
            device.SwitchOn = body.SwitchOn;
            return Results.Json(Portal.ApiDevice(device));
        });

        app.MapGet("/api/virtualmeters", (HttpContext http) =>
        {
            var account = portal.Basic(http);
            return account == null ? unauthorized : Results.Json(portal.DevicesOf(account).Where(d => d.OriginalId == null).Select(Portal.ApiDevice));
        });

        app.MapGet("/api/virtualmeters/active", (HttpContext http) =>
        {
            var account = portal.Basic(http);
            return account == null ? unauthorized : Results.Json(portal.DevicesOf(account).Where(d => d.OriginalId != null).Select(Portal.ApiDevice));
        });

        app.MapPost("/api/virtualmeters/active", (VirtualMeterRequest body, HttpContext http) =>
        {
            var account = portal.Basic(http);
            if (account == null)
            {
                return unauthorized;
            }
            var owned = portal.DevicesOf(account).ToList();
            var original = owned.FirstOrDefault(d => d.OriginalId == null && (d.Id.ToString() == body.SerialNumber || d.Serial.ToString() == body.SerialNumber));
            if (original == null)
            {
                return Results.NotFound();
            }
            var meter = owned.FirstOrDefault(d => d.OriginalId == original.Id);
            if (meter == null)
            {
                meter = new Device { Id = Guid.NewGuid(), Serial = original.Serial, Name = original.Name + " (virtual)", OriginalId = original.Id, Owner = account.Email, Online = original.Online };
                portal.Devices.Add(meter);
            }
            return Results.Json(Portal.ApiDevice(meter));
        });

        app.MapPost("/api/registration", (RegistrationRequest body, HttpContext http) =>
        {
            var account = portal.Session(http);
            if (account == null)
            {
                return unauthorized;
            }
            var device = portal.DeviceBySerial(body.SerialNumber);
            if (device == null)
            {
                return Results.NotFound();
            }
            device.PendingOwner = account.Email;
            if (device.Online)
            {
                // An online device reports at once, so only its connection is left to wait for.
                portal.BringOnline(device);
                return Results.Json(1);
            }
            return Results.Json(0);
        });

        app.MapGet("/api/registration/{serial}", (string serial, HttpContext http) =>
        {
            var account = portal.Session(http);
            if (account == null)
            {
                return unauthorized;
            }
            var device = portal.DeviceBySerial(serial);
            return device == null ? Results.NotFound() : Results.Json(device.Online && device.Owner == account.Email);
        });

        app.MapPost("/api/push/devices", (PushDeviceRequest body, HttpContext http) =>
        {
            var account = portal.Session(http);
            if (account == null)
            {
                return unauthorized;
            }
            if (string.IsNullOrEmpty(body.DeviceId))
            {
                return Results.BadRequest();
            }
            account.PushDeviceIds.Add(body.DeviceType + ":" + body.DeviceId);
            return Results.Ok();
        });

        app.MapGet("/api/push/notifications", (HttpContext http) =>
        {
            var account = portal.Session(http);
            if (account == null)
            {
                return unauthorized;
            }
            var alarms = account.Alarms.Where(a => !a.Delivered).ToList();
            alarms.ForEach(a => a.Delivered = true);
            return Results.Json(alarms.Select(a => new { a.MeterID, a.Message, a.CreationDate }));
        });

        app.MapGet("/api/chart/{meterId:guid}", (Guid meterId, int type, HttpContext http) =>
        {
            var account = portal.Session(http);
            if (account == null)
            {
                return unauthorized;
            }
            var device = portal.DevicesOf(account).FirstOrDefault(d => d.Id == meterId);
            return device == null ? Results.NotFound() : Results.Json(Portal.ChartData(device, type));
        });

        // The device in access-point mode: it takes the home Wi-Fi settings and, when they fit,
        // joins that network and comes online at the portal.
        app.MapPost("/device/wifi", (WifiSettings body) =>
        {
            var device = portal.DeviceBySerial(body.SerialNumber);
            if (device == null)
            {
                return Results.NotFound();
            }
            device.Wifi = body.Ssid;
            if (Portal.WifiPasswordFits(body.Ssid, body.Password))
            {
                portal.BringOnline(device);
            }
            return Results.Ok();
        });

        // The stand-in's own control calls: a device on mobile data comes online, a device raises
        // an alarm, and the mails the portal sent.
        app.MapPost("/control/online/{serial}", (string serial) =>
        {
            var device = portal.DeviceBySerial(serial);
            if (device == null)
            {
                return Results.NotFound();
            }
            portal.BringOnline(device);
            return Results.Ok();
        });

        app.MapPost("/control/alarm/{serial}", (string serial, string message) =>
        {
            var device = portal.DeviceBySerial(serial);
            if (device?.Owner == null)
            {
                return Results.NotFound();
            }
            portal.Accounts[device.Owner].Alarms.Add(new Alarm(device.Id, message, DateTime.Now));
            return Results.Ok();
        });

        app.MapGet("/control/mail/{email}", (string email) =>
            portal.Mails.TryGetValue(email, out var box) ? Results.Json(box) : Results.Json(new List<string>()));
    }

    public static string BaseUrl(HttpContext http) => http.Request.Scheme + "://" + http.Request.Host + "/";

    static bool IsEmail(string text)
    {
        return MailAddress.TryCreate(text ?? string.Empty, out var address) && address.Address == text && address.Host.Contains('.');
    }
}

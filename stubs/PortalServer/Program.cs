// Stand-in for the meter portal server and for a device in access-point mode (see README): an
// ASP.NET Core minimal API on loopback, state in memory, seeded from devices.json. It does the
// portal's work for the URLs in belbeNex.Url.ConnectionsUrls.
using System.Net;
using System.Text;
using System.Text.Json;

namespace PortalServer;

public class Device
{
    public Guid Id { get; set; }
    public long Serial { get; set; }
    public string Name { get; set; }
    public string NetworkConnection { get; set; }
    public int? HardwareVersion { get; set; }
    public int? FirmwareVersion { get; set; }
    public bool Switchable { get; set; }
    public bool Online { get; set; }
    public bool? SwitchOn { get; set; }
    public string AdditionalMeterSerialNumber { get; set; }
    public string Owner { get; set; }
    public string PendingOwner { get; set; }
    public Guid? OriginalId { get; set; }
    public string Wifi { get; set; }
}

public class Account
{
    public string Email { get; set; }
    public string Password { get; set; }
    public bool Confirmed { get; set; }
    public string ConfirmCode { get; set; }
    public bool TermsAccepted { get; set; }
    public HashSet<string> PushDeviceIds { get; } = new();
    public List<Alarm> Alarms { get; } = new();
}

public record Alarm(Guid MeterID, string Message, DateTime CreationDate)
{
    public bool Delivered { get; set; }
}

public class Portal
{
    public const string SessionCookie = "session";
    public readonly List<Device> Devices;
    public readonly Dictionary<string, Account> Accounts = new(StringComparer.OrdinalIgnoreCase);
    public readonly Dictionary<string, string> Sessions = new();
    public readonly Dictionary<string, Guid> LastDevice = new();
    public readonly Dictionary<string, List<string>> Mails = new(StringComparer.OrdinalIgnoreCase);

    public Portal(string devicesFile)
    {
        Devices = JsonSerializer.Deserialize<List<Device>>(File.ReadAllText(devicesFile));
    }

    public Device DeviceBySerial(string serial)
    {
        long.TryParse(serial?.Split('-')[0], out var number);
        return Devices.FirstOrDefault(d => d.Serial == number && d.OriginalId == null);
    }

    public Account Session(HttpContext http)
    {
        var token = http.Request.Cookies[SessionCookie];
        return token != null && Sessions.TryGetValue(token, out var email) ? Accounts[email] : null;
    }

    public Account Basic(HttpContext http)
    {
        var header = http.Request.Headers.Authorization.ToString();
        if (!header.StartsWith("Basic "))
        {
            return null;
        }
        var pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))).Split(':', 2);
        return pair.Length == 2 ? CheckPassword(pair[0], pair[1]) : null;
    }

    public Account CheckPassword(string email, string password)
    {
        return email != null && Accounts.TryGetValue(email, out var account) && account.Confirmed
            && account.Password != null && account.Password == password ? account : null;
    }

    public string StartSession(HttpContext http, Account account)
    {
        var token = Guid.NewGuid().ToString("N");
        Sessions[token] = account.Email;
        http.Response.Cookies.Append(SessionCookie, token, new CookieOptions { Path = "/" });
        return token;
    }

    public void Mail(string email, string text)
    {
        if (!Mails.TryGetValue(email, out var box))
        {
            Mails[email] = box = new List<string>();
        }
        box.Add(text);
        Console.WriteLine("mail to " + email + ": " + text);
    }

    /// <summary>
    /// A device that comes online belongs from then on to the account that started its
    /// registration.
    /// </summary>
    public void BringOnline(Device device)
    {
        device.Online = true;
        if (device.PendingOwner != null)
        {
            device.Owner = device.PendingOwner;
            device.PendingOwner = null;
        }
    }

    public IEnumerable<Device> DevicesOf(Account account) => Devices.Where(d => d.Owner == account.Email);

    public static object ApiDevice(Device d) => new
    {
        d.Id,
        d.Name,
        d.Serial,
        ActivePower = d.Online ? 0.25 * d.Serial % 7 : (double?)null,
        ActviePowerUnit = "kW",
        CounterReading = 1000 + d.Serial % 1000 * 1.5,
        CounterReadingUnit = "kWh",
        d.SwitchOn,
        ValueDate = d.Online ? DateTime.UtcNow : (DateTime?)null,
    };

    /// <summary>
    /// Hourly consumption of today for the meter; comparison charts add the same hour of the
    /// compared period as a second consumption.
    /// </summary>
    public static object ChartData(Device d, int type)
    {
        var day = DateTime.UtcNow.Date;
        var compare = type >= 10 && type <= 13;
        var values = Enumerable.Range(0, 24).Select(h =>
        {
            var start = day.AddHours(h);
            var consumptions = new List<object> { Consumption(d, start) };
            if (compare)
            {
                var back = type switch { 10 => start.AddYears(-1), 11 => start.AddMonths(-1), 12 => start.AddDays(-7), _ => start.AddDays(-1) };
                consumptions.Add(Consumption(d, back));
            }
            return new { Time = start, Consumptions = consumptions };
        }).ToList();
        var columns = new List<object> { new { Type = "datetime", Name = "Time", Role = "domain" }, new { Type = "number", Name = "Consumption", Role = "data" } };
        if (compare)
        {
            columns.Add(new { Type = "number", Name = "Compared", Role = "data" });
        }
        return new { PowerUnit = "kWh", Columns = columns, Values = values };
    }

    static object Consumption(Device d, DateTime start)
    {
        var value = Math.Round(0.2 + (d.Serial + start.Hour * 7 + start.DayOfYear) % 13 / 10.0, 2);
        return new { StartTime = start, EndTime = start.AddHours(1), Value = value };
    }

    /// <summary>
    /// The Wi-Fi networks the stand-in knows (BELBENEX_WIFI_NETWORKS, "SSID:SECURITY:PASSWORD;...").
    /// A device joins a listed network only with its password; an unlisted one is taken as given.
    /// </summary>
    public static bool WifiPasswordFits(string ssid, string password)
    {
        var networks = Environment.GetEnvironmentVariable("BELBENEX_WIFI_NETWORKS") ?? string.Empty;
        foreach (var entry in networks.Split(';', StringSplitOptions.RemoveEmptyEntries))
        {
            var parts = entry.Split(':');
            if (parts[0] == ssid)
            {
                return (parts.Length > 2 ? parts[2] : string.Empty) == (password ?? string.Empty);
            }
        }
        return !string.IsNullOrEmpty(ssid);
    }
}

public static class Program
{
    public static void Main(string[] args)
    {
        var url = args.Length > 0 ? args[0] : "http://127.0.0.1:5080";
        Create(url).Run();
    }

    public static WebApplication Create(string url)
    {
        var builder = WebApplication.CreateBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls(url);
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
        var app = builder.Build();
        var portal = new Portal(Path.Combine(AppContext.BaseDirectory, "devices.json"));
        // One request at a time, so the handlers share the state without locks of their own.
        var gate = new SemaphoreSlim(1);
        app.Use(async (http, next) =>
        {
            await gate.WaitAsync();
            try
            {
                await next();
            }
            finally
            {
                gate.Release();
            }
        });
        Api.Map(app, portal);
        Pages.Map(app, portal);
        return app;
    }
}

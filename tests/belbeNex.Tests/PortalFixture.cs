using System.Net;
using System.Net.Http.Json;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace belbeNex.Tests
{
    /// <summary>
    /// Starts the stand-in portal server once on a free loopback port, points the
    /// BELBENEX_PORTAL_URL setting at it, and makes accounts and devices through its endpoints.
    /// </summary>
    public static class PortalFixture
    {
        public static readonly string Url = Start();
        static int accounts;

        static string Start()
        {
            // The app's background work sleeps on pool threads: the switch service's loop, Wi-Fi
            // scans and checks, registration polling.
            ThreadPool.SetMinThreads(64, 64);
            var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var url = "http://127.0.0.1:" + port + "/";
            PortalServer.Program.Create(url).StartAsync().Wait();
            Environment.SetEnvironmentVariable("BELBENEX_PORTAL_URL", url);
            Environment.SetEnvironmentVariable("BELBENEX_DEVICE_URL", url + "device/");
            return url;
        }

        public static HttpClient Client(CookieContainer cookies = null)
        {
            return new HttpClient(new HttpClientHandler { CookieContainer = cookies ?? new CookieContainer() }) { BaseAddress = new Uri(Url) };
        }

        /// <summary>
        /// Signs up a new account and confirms it through the link the portal mailed.
        /// </summary>
        public static (string User, string Pwd) NewAccount()
        {
            var user = "user" + Interlocked.Increment(ref accounts) + "@mail.example";
            var client = Client();
            client.PostAsJsonAsync("api/account/register", new { Email = user, Password = "secret123" }).Result.EnsureSuccessStatusCode();
            var mail = client.GetFromJsonAsync<List<string>>("control/mail/" + user).Result.Last();
            client.GetAsync(mail.Substring(mail.IndexOf("/account/") + 1)).Result.EnsureSuccessStatusCode();
            return (user, "secret123");
        }

        public static List<Cookie> Login(string user, string pwd)
        {
            var cookies = new CookieContainer();
            Client(cookies).PostAsJsonAsync("api/account/login", new { UserName = user, Password = pwd }).Result.EnsureSuccessStatusCode();
            return cookies.GetAllCookies().ToList();
        }

        /// <summary>
        /// Registers the device to the logged-in account and brings it online.
        /// </summary>
        public static void AddDevice(List<Cookie> session, string serial)
        {
            var cookies = new CookieContainer();
            session.ForEach(cookies.Add);
            var client = Client(cookies);
            client.PostAsJsonAsync("api/registration", new { SerialNumber = serial }).Result.EnsureSuccessStatusCode();
            client.PostAsync("control/online/" + serial, null).Result.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Runs start, which hands the event's result to the given setter, and waits for it.
        /// </summary>
        public static T Wait<T>(Action<Action<T>> start)
        {
            var result = new TaskCompletionSource<T>();
            start(r => result.TrySetResult(r));
            Assert.True(result.Task.Wait(20000), "no callback");
            return result.Task.Result;
        }
    }
}

using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Brarinex.Host;
using Microsoft.AspNetCore.Builder;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Brarinex.Tests
{
    static class TestSetup
    {
        static int port;
        static WebApplication server;

        /// <summary>
        /// The app reads BRARINEX_DATA_DIR and BRARINEX_API_URL once per process, so every test run
        /// gets a fresh temporary data folder and one loopback port before any app code runs.
        /// </summary>
        [ModuleInitializer]
        internal static void Init()
        {
            var dir = Path.Combine(Path.GetTempPath(), "brarinex-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("BRARINEX_DATA_DIR", dir);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Environment.SetEnvironmentVariable("BRARINEX_API_URL", $"http://127.0.0.1:{port}/WebApi/");
        }

        /// <summary>
        /// (Re)starts the WebApi stand-in on the test port with its seed data as shipped.
        /// </summary>
        public static void FreshServer()
        {
            if (server != null)
            {
                server.StopAsync().GetAwaiter().GetResult();
                server.DisposeAsync().AsTask().GetAwaiter().GetResult();
            }
            server = WebApi.Server.Build(new[] { "--urls", $"http://127.0.0.1:{port}" });
            server.StartAsync().GetAwaiter().GetResult();
        }

        /// <summary>Stops the WebApi stand-in until the next FreshServer, so the app's requests fail.</summary>
        public static void StopServer() => server.StopAsync().GetAwaiter().GetResult();

        /// <summary>
        /// A fresh server, no remembered sign-in, an empty shopping cart, and the app started on its sign-in page.
        /// </summary>
        public static Driver StartApp()
        {
            FreshServer();
            File.Delete(Path.Combine(Environment.GetEnvironmentVariable("BRARINEX_DATA_DIR"), "preferences.txt"));
            new Brarinex.App.Service.ShoppingCartDetailService().Clear().GetAwaiter().GetResult();
            new Brarinex.App.Service.ShoppingCartMainService().Clear().GetAwaiter().GetResult();
            var driver = new Driver { Strict = true };
            driver.Start();
            return driver;
        }

        /// <summary>
        /// Signs in through the sign-in page as a user would and returns the screen after it.
        /// </summary>
        public static string SignIn(this Driver driver, string account, string password)
        {
            driver.Execute($"type account {account}");
            driver.Execute($"type password {password}");
            return driver.Execute("tap login");
        }
    }
}

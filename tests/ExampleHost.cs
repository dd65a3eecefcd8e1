/*
 * Starts the example program's host once per test process and hands out HTTP clients and its
 * service provider. The lazy start copies the example's settings and wwwroot into a temporary
 * folder and makes it the current directory. It then registers the caller controller by hand, sets
 * the service id environment variable and builds the host on a free loopback port. ClientAsync and
 * ServicesAsync await that start first, so BaseAddress and ContentRoot are set only after a first
 * await. FindExampleFolder and FreePort are also used by the ConfigApp fixture.
 */
using System.Net;
using System.Net.Sockets;
using Calrara.Fx.Example;
using Calrara.Fx.NetCore.WebApp.HostConfiguration;
using Microsoft.Extensions.Hosting;

namespace Calrara.Fx.NetCore.WebApp.Tests
{
    /// <summary>
    /// The example's host, started once per test process as the example starts it, in a fresh copy
    /// of the example's content root, listening on a free port of 127.0.0.1. The web app
    /// configuration is process-wide, so every test of this process shares this host.
    /// </summary>
    public static class ExampleHost
    {
        /// <summary>
        /// Lazy's default thread-safe mode lets concurrent first callers share one StartAsync task.
        /// Because the value is the task itself, a failed start is cached and fails every later
        /// caller as well.
        /// </summary>
        private static readonly Lazy<Task<IHost>> Started = new Lazy<Task<IHost>>(StartAsync);

        public static string BaseAddress { get; private set; }

        public static string ContentRoot { get; private set; }

        public static async Task<HttpClient> ClientAsync()
        {
            await Started.Value;
            // With cookies off, tests can send Cookie headers by hand and read each Set-Cookie
            // without a cookie jar. With redirects off, a redirect response reaches the test as it
            // is. Each call returns a new client that the caller must dispose.
            var client = new HttpClient(new HttpClientHandler { UseCookies = false, AllowAutoRedirect = false })
            {
                BaseAddress = new Uri(BaseAddress)
            };
            return client;
        }

        /// <summary>
        /// A client signed in as the user whose token key is given (Base64Url of the token JSON in
        /// the CalraraTokenKey header).
        /// </summary>
        public static async Task<HttpClient> ClientAsync(string tokenKey)
        {
            var client = await ClientAsync();
            client.DefaultRequestHeaders.Add("CalraraTokenKey", EncodeToken(tokenKey));
            return client;
        }

        public static string EncodeToken(string tokenKey)
        {
            // For a key k the header value is the Base64Url form of {"TokenKey":"k"}. The key is
            // inserted as it is, without JSON escaping.
            return Microsoft.IdentityModel.Tokens.Base64UrlEncoder.Encode($"{{\"TokenKey\":\"{tokenKey}\"}}");
        }

        public static async Task<IServiceProvider> ServicesAsync()
        {
            return (await Started.Value).Services;
        }

        private static async Task<IHost> StartAsync()
        {
            var example = FindExampleFolder();
            ContentRoot = Directory.CreateTempSubdirectory("calrara-example-").FullName;
            File.Copy(Path.Combine(example, "appsettings.json"), Path.Combine(ContentRoot, "appsettings.json"));
            CopyDirectory(Path.Combine(example, "wwwroot"), Path.Combine(ContentRoot, "wwwroot"));
            // The current directory is process-wide. Setting it before the host is built makes the
            // copy the host's content root.
            Directory.SetCurrentDirectory(ContentRoot);

            BaseAddress = $"http://127.0.0.1:{FreePort()}";
            // The hand registration and the environment variable are both in place before
            // CreateHost is called, so they exist when the host is built.
            CalraraWebAppConfiguration.Instance.ManuallyRegisterController().Add<CallerController>();
            Environment.SetEnvironmentVariable(SharedConstants.EnvironmentVariables.CalraraServiceInfo.ServiceId.EnvironmentVariableName, Program.ServiceId.ToString());
            var host = Program.CreateHost(new[] { "--urls", BaseAddress }).Build();
            await host.StartAsync();
            return host;
        }

        internal static string FindExampleFolder()
        {
            var directory = new DirectoryInfo(AppContext.BaseDirectory);
            // Walks up from the output folder. If no ancestor holds example/appsettings.json,
            // directory ends as null and the null-forgiving access throws a
            // NullReferenceException.
            while (directory != null && !File.Exists(Path.Combine(directory.FullName, "example", "appsettings.json")))
                directory = directory.Parent;
            return Path.Combine(directory!.FullName, "example");
        }

        private static void CopyDirectory(string source, string target)
        {
            Directory.CreateDirectory(target);
            // The target is created even when the source is missing, so the content root always
            // has a wwwroot folder.
            if (!Directory.Exists(source))
                return;
            foreach (var file in Directory.EnumerateFiles(source, "*", SearchOption.AllDirectories))
            {
                var targetFile = Path.Combine(target, Path.GetRelativePath(source, file));
                Directory.CreateDirectory(Path.GetDirectoryName(targetFile)!);
                File.Copy(file, targetFile);
            }
            // Also recreates empty folders, which the file loop alone would skip.
            foreach (var folder in Directory.EnumerateDirectories(source, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(Path.Combine(target, Path.GetRelativePath(source, folder)));
        }

        internal static int FreePort()
        {
            // Port 0 makes the operating system pick a free port. The listener is stopped right
            // away so the host can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}

/*
 * Runs the ConfigApp test app as a child dotnet process in one of two modes and checks over HTTP
 * which routes answer and what its probe endpoint reports. ConfigAppProcess builds a temporary
 * content root, starts the process, waits for its readiness route and tears everything down.
 * EmptyApp and OptionalApp only pick the mode. Each test class takes one of them as a class
 * fixture, so xUnit starts one process per class, and all tests of that class share it and its
 * Client.
 */
using System.Diagnostics;
using System.Net;
using System.Text.Json;
using Xunit;

namespace Calrara.Fx.NetCore.WebApp.Tests
{
    /// <summary>
    /// The tests' own app (ConfigApp) in a process of its own, started with a mode, in a fresh
    /// content root with the example's settings, on a free port of 127.0.0.1.
    /// </summary>
    public abstract class ConfigAppProcess : IAsyncLifetime
    {
        private readonly string _mode;
        private Process _process;
        private string _root;

        protected ConfigAppProcess(string mode) => _mode = mode;

        public HttpClient Client { get; private set; }

        public async Task InitializeAsync()
        {
            // The repository root is the parent of the example folder. ConfigApp.dll is looked up
            // under the same bin/<configuration>/<framework> folders as this test assembly, so
            // both must be built with the same configuration and target framework.
            var repo = Path.GetDirectoryName(ExampleHost.FindExampleFolder())!;
            // The trailing separator of AppContext.BaseDirectory is trimmed so that Name and
            // Parent give the last two folder names of the output path.
            var bin = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd('/', '\\'));
            var dll = Path.Combine(repo, "tests", "ConfigApp", "bin", bin.Parent!.Name, bin.Name, "ConfigApp.dll");
            // A new temporary folder per fixture keeps each process's settings and probe files
            // apart from the other fixture and from the shared example host.
            _root = Directory.CreateTempSubdirectory("calrara-configapp-").FullName;
            File.Copy(Path.Combine(repo, "example", "appsettings.json"), Path.Combine(_root, "appsettings.json"));
            // Both an image and a font exist on disk, so a 404 for one of them in the empty mode
            // comes from the app's routes, not from a missing file.
            foreach (var file in new[] { "images/probe.png", "fonts/probe.woff" })
            {
                var path = Path.Combine(_root, "wwwroot", "calrara", "dist", file);
                Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                File.WriteAllText(path, "probe");
            }

            var url = $"http://127.0.0.1:{ExampleHost.FreePort()}";
            // ArgumentList passes each argument as it is. The mode comes right after the dll,
            // --urls binds the free port, and the logging override lowers console output. The
            // working directory is the temporary root so that the copied appsettings.json is used.
            _process = Process.Start(new ProcessStartInfo("dotnet") { ArgumentList = { dll, _mode, "--urls", url, "--Logging:LogLevel:Default=Warning" }, WorkingDirectory = _root });
            Client = new HttpClient { BaseAddress = new Uri(url) };
            // Polls every 200 ms. A failed connection is swallowed only while fewer than 300 tries
            // have been made and the process is still running, which is about a minute. After that
            // the HttpRequestException escapes and fixture setup fails.
            for (var tries = 0; ; tries++)
            {
                try
                {
                    if ((await Client.GetAsync("/api/readiness")).IsSuccessStatusCode)
                        return;
                }
                catch (HttpRequestException) when (tries < 300 && !_process.HasExited)
                {
                }
                await Task.Delay(200);
            }
        }

        public async Task<Dictionary<string, string>> ProbeAsync()
        {
            return JsonSerializer.Deserialize<Dictionary<string, string>>(await Client.GetStringAsync("/probe/renamed"))!;
        }

        /// <summary>
        /// Kill(true) also ends child processes. Waiting for exit before deleting the root means
        /// the folder is not removed while the app is still running in it.
        /// </summary>
        public Task DisposeAsync()
        {
            Client?.Dispose();
            _process?.Kill(true);
            _process?.WaitForExit();
            Directory.Delete(_root, true);
            return Task.CompletedTask;
        }
    }

    public class EmptyApp : ConfigAppProcess
    {
        public EmptyApp() : base("empty") { }
    }

    public class OptionalApp : ConfigAppProcess
    {
        public OptionalApp() : base("optional") { }
    }

    public class EmptyConfigurationTests : IClassFixture<EmptyApp>
    {
        private readonly EmptyApp _app;
        private readonly HttpClient _client;

        public EmptyConfigurationTests(EmptyApp app) => (_app, _client) = (app, app.Client);

        [Fact]
        public async Task Empty_options_answer_the_chosen_routes_only()
        {
            // The fixture wrote both probe files, yet in the empty mode only the image route
            // answers.
            Assert.Equal(HttpStatusCode.OK, (await _client.GetAsync("/calrara/images/probe.png")).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await _client.GetAsync("/calrara/fonts/probe.woff")).StatusCode);
        }

        [Fact]
        public async Task Without_all_controllers_only_those_registered_by_hand_answer_with_their_model_configuration()
        {
            // Only the hand-registered probe controller answers, and only at its renamed path. The
            // hidden controller and the probe's default path both give 404.
            Assert.Equal(HttpStatusCode.NotFound, (await _client.GetAsync("/hidden")).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await _client.GetAsync("/probe")).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await _client.GetAsync("/probe/renamed")).StatusCode);
        }

        [Fact]
        public async Task Net_core_conversion_capabilities_register_the_conversion_service()
        {
            Assert.Equal("PropertyConverterService", (await _app.ProbeAsync())["conversionService"]);
        }
    }

    public class OptionalConfigurationTests : IClassFixture<OptionalApp>
    {
        private readonly OptionalApp _app;

        public OptionalConfigurationTests(OptionalApp app) => _app = app;

        [Fact]
        public async Task Optional_registrations_are_left_in_the_service_provider()
        {
            // One probe call returns every value as a string, so the option flags read "True"
            // rather than a boolean.
            var probe = await _app.ProbeAsync();

            Assert.Equal("ProbeCreator", probe["creator"]);
            Assert.Equal("True", probe["appOptions"]);
            Assert.Equal("True", probe["enterpriseOptions"]);
            Assert.Equal("True", probe["fxOptions"]);
            Assert.Equal("ProbeListener", probe["listener"]);
            Assert.Equal("ProbeDatabase", probe["database"]);
            Assert.Equal("3c1f0e2d-5b6a-4c7d-9e8f-0a1b2c3d4e5f", probe["serviceId"]);
        }

        [Fact]
        public async Task Identity_property_converters_are_gathered_for_the_conversion_service()
        {
            Assert.Equal("ProbeConverter", (await _app.ProbeAsync())["converters"]);
        }

        [Fact]
        public async Task Mvc_options_and_builder_are_reached_and_all_controllers_answer()
        {
            // The X-Probe header with value mvc-options shows that the MVC options callback ran. A
            // 200 from the hidden controller shows that all controllers are registered in this
            // mode.
            var response = await _app.Client.GetAsync("/hidden");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("mvc-options", response.Headers.GetValues("X-Probe").Single());
            Assert.Equal("ProbeFilter", (await _app.ProbeAsync())["mvcBuilder"]);
        }
    }
}

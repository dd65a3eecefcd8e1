/*
 * Checks how the shared example host serves images, fonts and script bundles from its copied
 * wwwroot/calrara/dist folder. The image and font tests write a random file there and fetch it.
 * The bundle tests use the sample bundle with and without sign-in, in debug mode and with Brotli.
 * The watch test builds its own CalraraBundledResourcesService over the host's memory cache and
 * environment, to see a changed file served fresh. Files are written into the running host's
 * content root, so no restart is needed.
 */
using System.IO.Compression;
using System.Net;
using System.Text;
using Calrara.Fx.Caching;
using Calrara.Fx.Models.Hosting;
using Calrara.Fx.NetCore.Hosting;
using Calrara.Fx.NetCore.WebApp.Services;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Calrara.Fx.NetCore.WebApp.Tests
{
    public class HostedResourcesTests
    {
        // The sample bundle that example/wwwroot/calrara/dist/bundles ships.
        private const string Bundle = "calrara/bundles/31a653a0-9631-4cc2-ac67-2f4458789eba/js";
        /// <summary>
        /// This is the bundle content served outside debug mode. The plain file returned in debug
        /// mode differs by its spaces and a trailing newline.
        /// </summary>
        private const string Minified = "window.calraraSample=\"bundle\";";

        /// <summary>
        /// These paths point into ExampleHost.ContentRoot, which is set only after a client or the
        /// services have been awaited.
        /// </summary>
        private static string Dist(params string[] parts) =>
            Path.Combine(new[] { ExampleHost.ContentRoot, "wwwroot", "calrara", "dist" }.Concat(parts).ToArray());

        /// <summary>
        /// A random GUID name keeps parallel tests and earlier runs apart. The image test checks
        /// that the bytes 1, 2, 3 come back unchanged.
        /// </summary>
        private static async Task<(HttpClient Client, string Name)> PlaceAsync(string folder, string extension)
        {
            var client = await ExampleHost.ClientAsync();
            var name = Guid.NewGuid() + extension;
            Directory.CreateDirectory(Dist(folder));
            await File.WriteAllBytesAsync(Dist(folder, name), new byte[] { 1, 2, 3 });
            return (client, name);
        }

        private static Task<HttpClient> SignedInAsync() => ExampleHost.ClientAsync("alice-token-key");

        [Fact]
        public async Task Image_comes_with_its_type_and_a_year_of_public_cache_and_a_missing_one_is_404()
        {
            var (client, name) = await PlaceAsync("images", ".png");

            // The relative path resolves against the client's BaseAddress.
            var response = await client.GetAsync("calrara/images/" + name);

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("image/png", response.Content.Headers.ContentType!.MediaType);
            Assert.True(response.Headers.CacheControl!.Public);
            // A year of public caching is expressed as a max-age of 365 days.
            Assert.Equal(TimeSpan.FromDays(365), response.Headers.CacheControl.MaxAge);
            Assert.Equal(new byte[] { 1, 2, 3 }, await response.Content.ReadAsByteArrayAsync());
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"calrara/images/{Guid.NewGuid()}.png")).StatusCode);
        }

        [Fact]
        public async Task Font_comes_as_an_attachment_for_any_origin_and_a_missing_one_is_404()
        {
            var (client, name) = await PlaceAsync("fonts", ".woff2");

            var response = await client.GetAsync("calrara/fonts/" + name);

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("font/woff2", response.Content.Headers.ContentType!.MediaType);
            Assert.Equal("attachment", response.Content.Headers.ContentDisposition!.DispositionType);
            Assert.Equal(name, response.Content.Headers.ContentDisposition.FileName);
            // Fonts are expected to allow any origin through the wildcard value.
            Assert.Equal("*", response.Headers.GetValues("Access-Control-Allow-Origin").Single());
            Assert.Equal(TimeSpan.FromDays(365), response.Headers.CacheControl!.MaxAge);
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"calrara/fonts/{Guid.NewGuid()}.woff2")).StatusCode);
        }

        [Fact]
        public async Task Bundle_needs_sign_in_serves_the_minified_file_and_an_unknown_id_is_404()
        {
            using var anonymous = await ExampleHost.ClientAsync();
            // Without the token header, the same bundle answers 401.
            Assert.Equal(HttpStatusCode.Unauthorized, (await anonymous.GetAsync(Bundle)).StatusCode);

            using var client = await SignedInAsync();
            var response = await client.GetAsync(Bundle);

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("text/javascript", response.Content.Headers.ContentType!.MediaType);
            Assert.Equal(Minified, await response.Content.ReadAsStringAsync());
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"calrara/bundles/{Guid.NewGuid()}/js")).StatusCode);
        }

        [Fact]
        public async Task Bundle_debug_gets_the_plain_file_and_br_gets_the_compressed_bytes_outside_debug()
        {
            using var client = await SignedInAsync();
            // Accept-Encoding br is sent on both requests, so the debug query is the only
            // difference between them.
            client.DefaultRequestHeaders.Add("Accept-Encoding", "br");

            var debug = await client.GetAsync(Bundle + "?debug=1");
            Assert.Empty(debug.Content.Headers.ContentEncoding);
            Assert.Equal("window.calraraSample = \"bundle\";\n", await debug.Content.ReadAsStringAsync());

            var brotli = await client.GetAsync(Bundle);
            Assert.Equal("br", brotli.Content.Headers.ContentEncoding.Single());
            // Vary must list Origin and Accept-Encoding in that order, so that caches keep
            // different origins and encodings apart.
            Assert.Equal(new[] { "Origin", "Accept-Encoding" }, brotli.Headers.Vary);
            // The body is decompressed with BrotliStream and must equal the minified text.
            using var decoded = new StreamReader(new BrotliStream(await brotli.Content.ReadAsStreamAsync(), CompressionMode.Decompress));
            Assert.Equal(Minified, await decoded.ReadToEndAsync());
        }

        [Fact]
        public async Task Watched_bundle_is_served_fresh_after_it_changes_on_disk()
        {
            var services = await ExampleHost.ServicesAsync();
            var id = Guid.NewGuid();
            await File.WriteAllTextAsync(Dist("bundles", id + ".js"), "old");
            // The service is built directly, outside the host, with the UnitTest environment. It
            // shares the host's memory cache and web host environment, so it reads the same
            // content root.
            var service = new CalraraBundledResourcesService(services.GetRequiredService<ICalraraMemoryCache>(), services.GetRequiredService<IWebHostEnvironment>(), new UnitTestEnvironment(), NullLogger<CalraraBundledResourcesService>.Instance);
            async Task<string> ContentAsync() => ((ICalraraBundleStringResourceData)await service.GetBundleResource(id, "js", false, true)).Content;
            Assert.Equal("old", await ContentAsync());

            await File.WriteAllTextAsync(Dist("bundles", id + ".js"), "new");
            // Polls at most 50 times with 100 ms between tries, about five seconds, for the change
            // on disk to show up.
            for (var i = 0; i < 50 && await ContentAsync() != "new"; i++)
                await Task.Delay(100);

            Assert.Equal("new", await ContentAsync());
        }

        /// <summary>
        /// A fixed environment value for the directly built service.
        /// </summary>
        private class UnitTestEnvironment : ICalraraHostingEnvironment
        {
            public CalraraHostingEnvironments Environment => CalraraHostingEnvironments.UnitTest;
        }
    }
}

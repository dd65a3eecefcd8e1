using System.Net;
using System.Text;
using Calrara.Fx.Caching;
using Microsoft.Extensions.Caching.Memory;
using Newtonsoft.Json.Linq;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;

namespace Calrara.Fx.NetCore.WebApp.Tests
{
    public class MediaPickerTests
    {
        /// <summary>
        /// Images in the private context need sign-in to read. The public context also answers
        /// anonymous reads.
        /// </summary>
        private const string PrivateImages = "3c1f8e2a-6b4d-4a7e-9f10-2d3e4f5a6b7c";
        private const string PublicImages = "7e2d4c6b-8a9f-4b1c-a3d5-e6f708192a3b";

        [Fact]
        public async Task Image_is_added_cropped_rendered_scaled_and_removed()
        {
            using var client = await ClientAsync("alice-token-key");
            // A solid 200×100 PNG, so only its size is checked.
            var png = Base64(new Image<Rgba32>(200, 100, new Rgba32(200, 30, 30)), png: true);

            // The crop is 150×80 at (10,5), and the stored image is served at that size. The
            // rendition 1 area is 160×90.
            var id = (int)(await SendAsync(client, HttpMethod.Post, "/api/mediapicker/image", NewImage(png, "red.png", PrivateImages,
                new { type = "Crop", positionLeft = 10, positionTop = 5, width = 150, height = 80 },
                new { renditionId = 1, positionLeft = 0, positionTop = 0, width = 160, height = 90 })))["data"]["calraraImageId"];

            var image = await client.GetAsync($"/api/mediapicker/image/{id}");
            Assert.Equal("image/png", image.Content.Headers.ContentType.MediaType);
            // 31536000 seconds is 365 days.
            Assert.Equal("public, max-age=31536000", image.Headers.CacheControl.ToString());
            Assert.Equal((150, 80), await SizeAsync(image));

            Assert.True((bool)(await SendAsync(client, HttpMethod.Post, $"/api/mediapicker/image/{id}/ensurerenditions", null))["success"]);
            Assert.Equal((160, 90), await SizeAsync(await client.GetAsync($"/api/mediapicker/image/{id}?renditionId=1")));
            // Rendition 1 stores two scalings; a new area for it drops both.
            await SizeAsync(await client.GetAsync($"/api/mediapicker/image/{id}?renditionId=1&scalingId=1"));
            // 160×90 scaled to a width of 24 gives 24×13.5, rounded to 24×14.
            Assert.Equal((24, 14), await SizeAsync(await client.GetAsync($"/api/mediapicker/image/{id}?renditionId=1&scalingId=2")));
            var updatedId = (int)(await SendAsync(client, HttpMethod.Put, "/api/mediapicker/image", new { mediaPickerImageId = id, transformedImage = new { },
                renditionData = new[] { new { renditionId = 1, positionLeft = 0, positionTop = 0, width = 32, height = 32 } } }))["data"]["calraraImageId"];
            await SendAsync(client, HttpMethod.Post, $"/api/mediapicker/image/{updatedId}/ensurerenditions", null);
            // The new 32×32 area gives 24×24, so the earlier 24×14 scaling was not reused.
            Assert.Equal((24, 24), await SizeAsync(await client.GetAsync($"/api/mediapicker/image/{updatedId}?renditionId=1&scalingId=2")));
            // Scaling 1 (at most 40 px) of the cropped image, and of a 1:1 ratio rendition made on demand.
            Assert.Equal((40, 21), await SizeAsync(await client.GetAsync($"/api/mediapicker/image/{id}?scalingId=1")));
            // 100×100 matches the original's 100 px height, not the crop's 80. The file name
            // segment in the path is accepted.
            Assert.Equal((100, 100), await SizeAsync(await client.GetAsync($"/api/mediapicker/image/{id}/red.png?renditionId=2")));
            // The original route always returns the uncropped 200×100 upload.
            Assert.Equal((200, 100), await SizeAsync(await client.GetAsync($"/api/mediapicker/image/original/{id}")));
            // The first crop of an image added without one, sent with no new image data.
            var plainId = (int)(await SendAsync(client, HttpMethod.Post, "/api/mediapicker/image", NewImage(png, "red.png", PrivateImages, null, null)))["data"]["calraraImageId"];
            var croppedId = (int)(await SendAsync(client, HttpMethod.Put, "/api/mediapicker/image", new { mediaPickerImageId = plainId,
                transformedImage = new { transformations = new[] { new { type = "Crop", positionLeft = 0, positionTop = 0, width = 50, height = 20 } } } }))["data"]["calraraImageId"];
            Assert.Equal((50, 20), await SizeAsync(await client.GetAsync($"/api/mediapicker/image/{croppedId}")));
            // An image that can't be cropped is copied with its renditions.
            var svgId = (int)(await SendAsync(client, HttpMethod.Post, "/api/mediapicker/image", NewImage(Convert.ToBase64String(Encoding.UTF8.GetBytes("<svg xmlns=\"http://www.w3.org/2000/svg\"/>")), "logo.svg", PrivateImages, null,
                new { renditionId = 1, positionLeft = 0, positionTop = 0, width = 5, height = 5 })))["data"]["calraraImageId"];
            Assert.True((bool)(await SendAsync(client, HttpMethod.Post, $"/api/mediapicker/image/{svgId}/copy", new { mediaPickerImageId = svgId, targetProviderContext = new { storageProviderContextId = PrivateImages } }))["success"]);

            // Remove answers with the removed id. A later GET of it gives 500 with a plain text
            // message.
            var removed = await SendAsync(client, HttpMethod.Post, $"/api/mediapicker/image/{id}/remove", new { mediaPickerImageId = id });
            Assert.Equal(id, (int)removed["data"]["calraraImageId"]);
            var gone = await client.GetAsync($"/api/mediapicker/image/{id}");
            Assert.Equal(HttpStatusCode.InternalServerError, gone.StatusCode);
            Assert.Equal("Error when getting image.", await gone.Content.ReadAsStringAsync());

            // Bytes that are not an image are refused with success false rather than stored.
            var text = await SendAsync(client, HttpMethod.Post, "/api/mediapicker/image", NewImage(Convert.ToBase64String(Encoding.UTF8.GetBytes("hello")), "notes.txt", PrivateImages, null, null));
            Assert.False((bool)text["success"]);
        }

        [Fact]
        public async Task Anonymous_readers_get_images_only_where_the_context_allows_and_never_change_them()
        {
            using var alice = await ClientAsync("alice-token-key");
            using var anonymous = await ExampleHost.ClientAsync();
            // A portrait 120×160 JPEG, so a 16:9 cut keeps the full width.
            var jpeg = Base64(new Image<Rgb24>(120, 160, new Rgb24(20, 120, 220)), png: false);
            // Rendition 1 (16:9) without an area: cut by ratio from the whole image.
            var publicId = (int)(await SendAsync(alice, HttpMethod.Post, "/api/mediapicker/image", NewImage(jpeg, "blue.jpg", PublicImages, null,
                new { renditionId = 1 })))["data"]["calraraImageId"];
            var privateId = (int)(await SendAsync(alice, HttpMethod.Post, "/api/mediapicker/image", NewImage(jpeg, "blue.jpg", PrivateImages, null, null)))["data"]["calraraImageId"];
            await SendAsync(alice, HttpMethod.Post, $"/api/mediapicker/image/{publicId}/ensurerenditions", null);

            var rendition = await anonymous.GetAsync($"/api/mediapicker/image/{publicId}?renditionId=1");
            Assert.Equal("image/jpeg", rendition.Content.Headers.ContentType.MediaType);
            // 120 wide at 16:9 is 120×67.5, so 67.
            Assert.Equal((120, 67), await SizeAsync(rendition));
            Assert.Equal(HttpStatusCode.OK, (await anonymous.GetAsync($"/api/mediapicker/image/original/{publicId}")).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, (await anonymous.GetAsync($"/api/mediapicker/image/{privateId}")).StatusCode);

            // Anonymous copy and remove get 401 even in the public context. The image still
            // answers afterwards.
            var copy = await anonymous.PostAsync($"/api/mediapicker/image/{publicId}/copy", Json(new { mediaPickerImageId = publicId, targetProviderContext = new { storageProviderContextId = PublicImages } }));
            var remove = await anonymous.PostAsync($"/api/mediapicker/image/{publicId}/remove", Json(new { mediaPickerImageId = publicId }));
            Assert.Equal(HttpStatusCode.Unauthorized, copy.StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, remove.StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await anonymous.GetAsync($"/api/mediapicker/image/{publicId}")).StatusCode);
        }

        [Fact]
        public async Task Synchronized_cache_runs_the_factory_once_for_callers_of_one_key()
        {
            var cache = new CalraraSynchronizedMemoryCache(new MemoryCache(new MemoryCacheOptions()));
            var runs = 0;

            // Eight callers of one key overlap for the factory's 50 ms delay. Only one may run it,
            // and all get its value.
            var results = await Task.WhenAll(Enumerable.Range(0, 8).Select(_ => cache.GetOrSetDependencyCacheAsync("key", async entry =>
            {
                Interlocked.Increment(ref runs);
                await Task.Delay(50);
                return "file.png";
            }).AsTask()));

            Assert.Equal(1, runs);
            Assert.All(results, result => Assert.Equal("file.png", result.Value));
        }

        private static object NewImage(string base64, string fileName, string contextId, object crop, object rendition)
        {
            return new
            {
                originalImage = new { base64, fileName },
                providerContext = new { storageProviderContextId = contextId },
                transformedImage = crop == null ? null : new { transformations = new[] { crop } },
                renditionData = rendition == null ? null : new[] { rendition }
            };
        }

        private static Task<HttpClient> ClientAsync(string tokenKey) => ExampleHost.ClientAsync(tokenKey);

        private static async Task<JObject> SendAsync(HttpClient client, HttpMethod method, string path, object body)
        {
            // A null body is sent as the JSON literal "null", as ensurerenditions receives it.
            var response = await client.SendAsync(new HttpRequestMessage(method, path) { Content = Json(body) });
            // The body is parsed whatever the status, so callers check "success" themselves.
            return JObject.Parse(await response.Content.ReadAsStringAsync());
        }

        private static StringContent Json(object body)
        {
            return new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
        }

        private static string Base64(Image image, bool png)
        {
            // The image passed in is disposed here, so each call needs a new one.
            using (image)
            using (var stream = new MemoryStream())
            {
                if (png)
                    image.SaveAsPng(stream);
                else
                    image.SaveAsJpeg(stream);
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        private static async Task<(int, int)> SizeAsync(HttpResponseMessage response)
        {
            // Every size check also requires a 200.
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // Identify reads only the header for the size and does not decode the pixels.
            var info = Image.Identify(await response.Content.ReadAsByteArrayAsync());
            return (info.Width, info.Height);
        }
    }
}

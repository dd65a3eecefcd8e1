/*
 * Exercises the document file storage API of the shared example host as the signed-in test user.
 * It covers multipart upload, metadata read, download as attachment or inline, content
 * replacement, metadata update, folder move and delete. Helpers upload a file and return its
 * stored record, parse each response into a JObject, and build the query that identifies a file
 * for every later call. Each test uses a new folder name, so tests sharing the host do not see
 * each other's files.
 */
using System.Net;
using System.Text;
using Calrara.Fx.Example;
using Calrara.Fx.FileStorage.HttpContract;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Calrara.Fx.NetCore.WebApp.Tests
{
    public class FileStorageTests
    {
        /// <summary>
        /// The base route is built from the DocumentMetadata type, with a leading slash so it
        /// resolves against the host root.
        /// </summary>
        private static readonly string Base = "/" + Routes.CreateBaseRouteForType<DocumentMetadata>();

        [Fact]
        public async Task Files_round_trip_through_upload_download_update_move_and_delete()
        {
            using var client = await SignedInClientAsync();
            // The "N" format gives 32 hex digits with no hyphens, which fits in one folder
            // segment.
            var folder = Guid.NewGuid().ToString("N");
            var notes = await UploadAsync(client, "notes.txt", folder, "hello");
            var report = await UploadAsync(client, "report.pdf", folder, "%PDF");

            Assert.Equal("notes.txt", (string)(await ReadAsync(await client.GetAsync(Base + "?" + Ref(notes))))["data"]["metadata"]["fileName"]);
            var download = await client.GetAsync(Base + "/file?" + Ref(report));
            Assert.Equal("application/pdf", download.Content.Headers.ContentType.MediaType);
            Assert.Equal("attachment", download.Content.Headers.ContentDisposition.DispositionType);
            Assert.Equal("%PDF", await download.Content.ReadAsStringAsync());
            var open = await client.GetAsync(Base + "/file/open?" + Ref(report));
            Assert.Equal("inline", open.Content.Headers.ContentDisposition.DispositionType);

            // The whole record goes back as fileToUpdateJson, read with JsonConvert's defaults.
            var replace = new MultipartFormDataContent { { new StringContent("hello again"), "content", "notes.txt" }, { new StringContent(notes.ToString()), "fileToUpdateJson" } };
            Assert.True((bool)(await ReadAsync(await client.PutAsync(Base + "/file", replace)))["success"]);
            // Renaming the file to .csv is expected to change its served content type, which is
            // checked after the move as text/csv.
            notes["metadata"]["fileName"] = "notes.csv";
            var update = new StringContent(notes.ToString(), Encoding.UTF8, "application/json");
            Assert.Equal("notes.csv", (string)(await ReadAsync(await client.PutAsync(Base, update)))["data"]["metadata"]["fileName"]);

            var target = folder + "/moved";
            // Moves the folder's files into a subfolder of it. The next read expects the report's
            // storageFolderPath to equal the target.
            Assert.True((bool)(await ReadAsync(await client.PostAsync($"{Base}/movefiles?sourceStorageFolderPath={folder}&targetStorageFolderPath={target}", null)))["success"]);
            Assert.Equal(target, (string)(await ReadAsync(await client.GetAsync(Base + "?" + Ref(report))))["data"]["storageFolderPath"]);
            download = await client.GetAsync(Base + "/file?" + Ref(notes));
            Assert.Equal("text/csv", download.Content.Headers.ContentType.MediaType);
            Assert.Equal("hello again", await download.Content.ReadAsStringAsync());

            // After the delete, the metadata read fails with a message that contains the fileId.
            // The download then answers 400 with that same message as its body.
            Assert.True((bool)(await ReadAsync(await client.DeleteAsync(Base + "?" + Ref(report))))["success"]);
            var gone = await ReadAsync(await client.GetAsync(Base + "?" + Ref(report)));
            Assert.False((bool)gone["success"]);
            Assert.Contains((string)report["fileId"], (string)gone["errorMessage"]);
            download = await client.GetAsync(Base + "/file?" + Ref(report));
            Assert.Equal(HttpStatusCode.BadRequest, download.StatusCode);
            Assert.Equal((string)gone["errorMessage"], await download.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task A_given_download_name_is_url_decoded_and_keeps_the_stored_content_type()
        {
            using var client = await SignedInClientAsync();
            var notes = await UploadAsync(client, "notes.txt", Guid.NewGuid().ToString("N"), "hello");

            // %2520 is decoded once by the query string to %20 and once more by the endpoint,
            // which gives "my notes.pdf". The .pdf name does not replace the stored text/plain
            // type.
            var download = await client.GetAsync(Base + "/file?" + Ref(notes) + "&fileDownloadName=my%2520notes.pdf");

            Assert.Equal("text/plain", download.Content.Headers.ContentType.MediaType);
            Assert.Equal("my notes.pdf", download.Content.Headers.ContentDisposition.FileNameStar);
        }

        private static Task<HttpClient> SignedInClientAsync() => ExampleHost.ClientAsync("alice-token-key");

        /// <summary>
        /// Sends the content as a file part named content and the metadata as a JSON string part
        /// named metadataJson. It returns the data record from the response, which later calls use
        /// both as the file reference and as the update body.
        /// </summary>
        private static async Task<JToken> UploadAsync(HttpClient client, string fileName, string folder, string content)
        {
            var form = new MultipartFormDataContent
            {
                { new StringContent(content), "content", fileName },
                { new StringContent(new JObject { ["fileName"] = fileName, ["folder"] = folder }.ToString()), "metadataJson" }
            };
            return (await ReadAsync(await client.PostAsync(Base + "/file", form)))["data"];
        }

        private static async Task<JObject> ReadAsync(HttpResponseMessage response)
        {
            return JObject.Parse(await response.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// The three ids read from a stored record together identify the file for the read,
        /// download, open and delete routes.
        /// </summary>
        private static string Ref(JToken file)
        {
            return $"fileId={file["fileId"]}&metadataTypeId={file["metadataTypeId"]}&calraraServiceId={file["calraraServiceId"]}";
        }
    }
}

/*
 * Drives the versioned data routes for the Announcement type through the example host. Each call
 * posts a JSON-serialized anonymous object to the type's base route plus an action name as a
 * signed-in user, then reads the reply's success, errorMessage and data fields. One test follows
 * an item from creation to deletion, one checks checkout ownership between two users, and one
 * checks that registering a data type owned by another service id is refused.
 */
using System.Text;
using Calrara.Fx.Example;
using Calrara.Fx.Models.VersionedData;
using Calrara.Fx.NetCore.VersionedData;
using Calrara.Fx.NetCore.WebApp.Controllers.VersionedData;
using Calrara.Fx.NetCore.WebApp.HostConfiguration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Calrara.Fx.NetCore.WebApp.Tests
{
    public class VersionedDataTests
    {
        /// <summary>
        /// The base route for Announcement is wrapped in slashes, so an action name such as
        /// "create" is appended directly.
        /// </summary>
        private static readonly string Route = "/" + VersionedDataService.Routes.CreateBaseRouteForType<Announcement>() + "/";

        private static async Task<JObject> PostAsync(string user, string action, object body)
        {
            using var client = await ExampleHost.ClientAsync($"{user}-token-key");
            // Anonymous objects serialize with their property names as written, so the lower-case
            // names here are the names sent.
            var response = await client.PostAsync(Route + action, new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"));
            return JObject.Parse(await response.Content.ReadAsStringAsync());
        }

        private static async Task<JToken> DataAsync(string user, string action, object body)
        {
            var response = await PostAsync(user, action, body);
            // errorMessage is passed as the assertion message so that a failed call reports the
            // server's reason; only the data field is returned.
            Assert.True((bool)response["success"], (string)response["errorMessage"]);
            return response["data"];
        }

        [Fact]
        public async Task A_data_item_goes_through_its_life_cycle()
        {
            var id = (string)(await DataAsync("alice", "create", new { title = "Hello", text = "draft" }))["id"];
            // { id } serves as the data identifier. Update succeeds here without an explicit
            // checkout, so the new item is already editable by its creator.
            var item = new { id };
            await DataAsync("alice", "update", new { id, data = new { title = "Hello", text = "edited" } });
            var checkedIn = await DataAsync("alice", "checkin", item);
            Assert.Null((string)checkedIn["checkedOutBy"]);
            Assert.Equal("edited", (string)checkedIn["data"]["text"]);

            var versionId = (int)checkedIn["versionId"];
            // The checked-in version is the latest draft until it is published.
            Assert.Equal(versionId, (int)(await DataAsync("alice", "getlatestversionref", item))["latestDraft"]["versionId"]);
            await DataAsync("alice", "publish", new { versionId });
            // Takes an array of identifiers and answers with an object keyed by each id.
            var refs = await DataAsync("alice", "getlatestpublishedversionrefs", new[] { item });
            Assert.Equal(versionId, (int)refs[id]["versionId"]);

            await DataAsync("alice", "checkout", new { dataIdentifier = item });
            await DataAsync("alice", "update", new { id, data = new { title = "Hello", text = "next" } });
            var latest = await DataAsync("alice", "getlatest", item);
            // After checkout and edit, getlatest keeps the caller's checked-out copy apart from
            // the published version, and no draft is reported.
            Assert.Equal("next", (string)latest["latestCheckedoutByMe"]["data"]["text"]);
            Assert.Equal("edited", (string)latest["latestPublished"]["data"]["text"]);
            Assert.Equal(JTokenType.Null, latest["latestDraft"].Type);

            // Discarding the checked-out edit returns the published versionId, and afterward the
            // version history holds a single entry.
            Assert.Equal(versionId, (int)(await DataAsync("alice", "discard", item))["versionId"]);
            Assert.Single(await DataAsync("alice", "getversioninfo", item));
            Assert.Single(await DataAsync("alice", "delete", item));
            Assert.Empty(await DataAsync("alice", "get", item));
        }

        [Fact]
        public async Task Only_the_checkout_owner_edits_until_another_takes_it_over()
        {
            var id = (string)(await DataAsync("alice", "create", new { title = "Mine" }))["id"];
            var update = new { id, data = new { title = "Changed" } };

            Assert.False((bool)(await PostAsync("bob", "update", update))["success"]);
            // Without takeOver, checking out an item held by someone else fails. With takeOver,
            // the checkout moves to the second user, and the first user can no longer update.
            Assert.False((bool)(await PostAsync("bob", "checkout", new { dataIdentifier = new { id } }))["success"]);
            var takenOver = await DataAsync("bob", "checkout", new { dataIdentifier = new { id }, takeOver = true });
            Assert.Equal("bob@example.com", (string)takenOver["checkedOutBy"]);
            Assert.False((bool)(await PostAsync("alice", "update", update))["success"]);

            // Bob may edit but, without the Tenant Administrator role, not publish.
            var versionId = (int)(await DataAsync("bob", "checkin", update))["versionId"];
            Assert.False((bool)(await PostAsync("bob", "publish", new { versionId }))["success"]);
        }

        [Fact]
        public async Task A_data_type_owned_by_another_service_is_refused()
        {
            // This call is awaited only so that the example host is set up before its
            // configuration instance is used; the client is discarded.
            await ExampleHost.ClientAsync();
            var configuration = new CalraraFxNetCoreWebAppConfiguration(CalraraWebAppConfiguration.Instance);

            var error = Assert.Throws<ArgumentException>(() => configuration.AddVersionedDataStorageCapabilities<ForeignData, ForeignPermissions>(Guid.NewGuid()));

            // The message ends with the running program's service id, which the random id in
            // ForeignData never matches.
            Assert.EndsWith($"current calrara service id is: {Program.ServiceId}", error.Message);
        }

        public class ForeignData : DataToVersion
        {
            /// <summary>
            /// A fresh random service id for each instance makes this type belong to another
            /// service.
            /// </summary>
            public ForeignData() => CalraraServiceId = Guid.NewGuid();
        }

        public class ForeignPermissions : IVersionedDataTypePermissionHandler<ForeignData>
        {
            /// <summary>
            /// Both checks allow everything, so the refusal asserted above can come only from the
            /// service id check.
            /// </summary>
            public ValueTask<bool> CanEditAsync(Guid id) => ValueTask.FromResult(true);
            public ValueTask<bool> CanPublishAsync(Guid id) => ValueTask.FromResult(true);
        }
    }
}

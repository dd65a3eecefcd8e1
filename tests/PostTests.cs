/*
 * Drives the post comment API of the shared example host as two signed-in users: create, read,
 * list by topic, edit, react, like and delete. Each test uses a new topic GUID, so the context
 * listing sees only its own posts. Records returned by the API are changed and sent back as
 * request bodies.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace Calrara.Fx.NetCore.WebApp.Tests
{
    public class PostTests
    {
        private const string Route = "/api/post/comment";

        /// <summary>
        /// A null body is passed on as null, so the request is sent with no content.
        /// </summary>
        private static Task<JObject> SendAsync(string user, HttpMethod method, string url, JToken body = null)
            => SignedInApi.SendAsync(user, method, url, body?.ToString());

        private static async Task<JToken> CreateAsync(string user, string text, Guid topicId)
        {
            // Serialises to {"text": ..., "context": {"topicId": ...}}. The full response is used
            // as the assertion message, so a failed create shows the server's error.
            var body = JObject.FromObject(new { text, context = new { topicId } });
            var created = await SendAsync(user, HttpMethod.Post, Route, body);
            Assert.True((bool)created["success"], created.ToString());
            return created["data"];
        }

        private static string Query(JToken post)
        {
            var reference = post["reference"];
            // The reference fields of a returned post make up the query for read and delete.
            return $"{Route}?postId={reference["postId"]}&calraraServiceId={reference["calraraServiceId"]}&postTypeId={reference["postTypeId"]}";
        }

        private static IEnumerable<string> Texts(JObject response) => response["data"].Select(p => (string)p["post"]["text"]);

        [Fact]
        public async Task Posts_round_trip_through_the_api()
        {
            var topicId = Guid.NewGuid();
            var first = await CreateAsync("alice", "first", topicId);
            await CreateAsync("bob", "second", topicId);

            var got = await SendAsync("bob", HttpMethod.Get, Query(first));
            Assert.Equal("first", (string)got["data"]["post"]["text"]);
            Assert.Equal("alice@example.com", (string)got["data"]["createdBy"]);
            // The context listing is expected to return the topic's posts in creation order.
            Assert.Equal(new[] { "first", "second" }, Texts(await SendAsync("alice", HttpMethod.Get, $"{Route}/context?topicId={topicId}")));

            first["post"]["text"] = "edited";
            var updated = await SendAsync("alice", HttpMethod.Put, Route, first);
            Assert.Equal("edited", (string)updated["data"]["post"]["text"]);

            var reacted = await SendAsync("alice", HttpMethod.Post, $"{Route}/reacts?isReacts=true&reactionType=Love", first);
            // Love is expected back as reaction type 1, and as the only reaction.
            Assert.Equal(1, (int)reacted["data"]["reactions"].Single()["reactionType"]);
            // Removing a Wow reaction that was never added leaves the Love reaction in place.
            var otherType = await SendAsync("alice", HttpMethod.Post, $"{Route}/reacts?isReacts=false&reactionType=Wow", first);
            Assert.Single(otherType["data"]["reactions"]);
            var unreacted = await SendAsync("alice", HttpMethod.Post, $"{Route}/reacts?isReacts=false&reactionType=Love", first);
            Assert.Empty(unreacted["data"]["reactions"]);

            // The second user may delete the first user's post. The response holds the deleted
            // post with its edited text.
            var deleted = await SendAsync("bob", HttpMethod.Delete, Query(first));
            Assert.Equal("edited", (string)deleted["data"]["post"]["text"]);
            Assert.False((bool)(await SendAsync("alice", HttpMethod.Get, Query(first)))["success"]);
            Assert.Equal(new[] { "second" }, Texts(await SendAsync("alice", HttpMethod.Get, $"{Route}/context?topicId={topicId}")));
        }

        [Fact]
        public async Task Like_toggles_per_user()
        {
            var post = await CreateAsync("alice", "liked", Guid.NewGuid());

            // Each PUT toggles the caller's like. The first user likes, then the second user is
            // added, and the first user's second call removes only their own like.
            async Task<string[]> LikeAsync(string user) =>
                (await SendAsync(user, HttpMethod.Put, $"{Route}/like", post))["data"]["likes"].Select(l => (string)l).ToArray();

            Assert.Equal(new[] { "alice@example.com" }, await LikeAsync("alice"));
            Assert.Equal(new[] { "alice@example.com", "bob@example.com" }, await LikeAsync("bob"));
            Assert.Equal(new[] { "bob@example.com" }, await LikeAsync("alice"));
        }
    }
}

/*
 * Adds, lists and removes queryable property mappings of a table through the API, first as an
 * administrator and then as a second, non-administrator user. Each test uses a new table name, so
 * mappings from other tests and earlier runs do not show up.
 */
using Xunit;

namespace Calrara.Fx.NetCore.WebApp.Tests
{
    public class QueryablePropertiesTests
    {
        private const string Api = "/api/queryableproperties/";

        private static async Task<string[]> ListAsync(string what, string table)
        {
            var response = await SignedInApi.SendAsync("alice", HttpMethod.Get, $"{Api}{what}?tableName={table}");
            // Names are sorted so the assertions do not depend on the order the server returns
            // them in.
            return response["data"].Select(m => (string)m["internalName"]).OrderBy(n => n).ToArray();
        }

        [Fact]
        public async Task An_administrator_adds_lists_and_removes_mappings_of_a_table()
        {
            // "t" followed by 32 hex digits gives a fresh name that starts with a letter.
            var table = "t" + Guid.NewGuid().ToString("N");

            var exists = await SignedInApi.SendAsync("alice", HttpMethod.Post, Api + "mappings/exists");
            // Two mappings for the same table are sent together as one JSON array.
            var added = await SignedInApi.SendAsync("alice", HttpMethod.Post, Api + "add",
                $"[{{\"tableName\":\"{table}\",\"internalName\":\"department\"}},{{\"tableName\":\"{table}\",\"internalName\":\"country\"}}]");

            Assert.True((bool)exists["success"]);
            Assert.True((bool)added["success"]);
            Assert.Equal(new[] { "country", "department" }, await ListAsync("computed", table));
            Assert.Equal(new[] { "country", "department" }, await ListAsync("definition", table));

            var removed = await SignedInApi.SendAsync("alice", HttpMethod.Post, Api + "remove",
                $"{{\"tableName\":\"{table}\",\"internalName\":\"country\"}}");

            // The response to remove echoes the mapping that was removed.
            Assert.Equal("country", (string)removed["data"]["internalName"]);
            Assert.Equal(new[] { "department" }, await ListAsync("computed", table));
        }

        [Fact]
        public async Task A_non_administrator_is_refused_every_change_and_changes_nothing()
        {
            var table = "t" + Guid.NewGuid().ToString("N");
            var mapping = $"{{\"tableName\":\"{table}\",\"internalName\":\"department\"}}";
            // The administrator adds one mapping first, so the final listing can show that the
            // refused calls changed nothing.
            await SignedInApi.SendAsync("alice", HttpMethod.Post, Api + "add", $"[{mapping}]");

            var responses = new[]
            {
                await SignedInApi.SendAsync("bob", HttpMethod.Post, Api + "add", $"[{mapping.Replace("department", "country")}]"),
                await SignedInApi.SendAsync("bob", HttpMethod.Post, Api + "remove", mapping),
                await SignedInApi.SendAsync("bob", HttpMethod.Post, Api + "mappings/exists")
            };

            // Every one of the three calls, including the exists check, is answered with code 401
            // in the response body.
            Assert.All(responses, r => Assert.Equal(401, (int)r["code"]));
            Assert.Equal(new[] { "department" }, await ListAsync("computed", table));
        }
    }
}

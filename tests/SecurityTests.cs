/*
 * Exercises the security API through the example host. Each test posts JSON to a route under
 * /api/security/ as a user chosen by token key, then checks the parsed JSON body, and for updates
 * also the response headers or the role store's applied settings. The tests share the host's
 * state, so role membership granted by one call is visible to later calls.
 */
using System.Text;
using Calrara.Fx.Stubs;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Calrara.Fx.NetCore.WebApp.Tests
{
    public class SecurityTests
    {
        /// <summary>
        /// Role ids are sent as roleId in update settings and as entries of the evaluate array; the
        /// evaluate response is keyed by these same strings.
        /// </summary>
        private const string TenantAdministrator = "67daa6ca-168e-458f-96c8-4162b77fc99f";
        private const string BusinessProfileAdministrator = "64562087-f391-4244-a70b-81fcdbc2cc64";
        private const string BusinessProfileViewer = "cffcab14-085f-4add-83fa-ac078e680ee3";
        private const string AppInstanceAdministrator = "f17d076c-d46b-43fd-94e2-e664dd43ed92";
        private const string Editor = "8bb7921c-9560-4971-937b-a61f85f08937";
        private const string Reviewer = "8c782889-8e08-4d4d-b01d-7608ded37d60";

        [Fact]
        public async Task Evaluate_answers_each_asked_role_for_the_signed_in_user()
        {
            // A random id that matches no role, to show that every asked id gets an answer, with
            // an unknown one answered as unauthorized.
            var unknown = Guid.NewGuid().ToString();

            var (_, body) = await PostAsync("alice", "roles/custom/evaluate", $"[\"{TenantAdministrator}\",\"{Editor}\",\"{unknown}\"]");

            Assert.True((bool)body[TenantAdministrator]!["isAuthorized"]!);
            Assert.True((bool)body[Editor]!["isAuthorized"]!);
            Assert.False((bool)body[unknown]!["isAuthorized"]!);
        }

        [Fact]
        public async Task Update_by_an_administrator_changes_the_members_and_marks_the_session_cache_while_others_are_refused()
        {
            // The order of the three calls matters: this grant makes the second user a Reviewer
            // member, the refused call below tries to empty that list, and the last evaluate shows
            // that the grant stood and the refusal changed nothing.
            var (response, body) = await PostAsync("alice", "update/settings", $"{{\"permissionSettings\":[{{\"roleId\":\"{Reviewer}\",\"members\":[\"bob@example.com\"]}}]}}");
            Assert.True((bool)body["success"]!);
            Assert.Contains(response.Headers.GetValues("Set-Cookie"), c => c.StartsWith("calrarasessioncachestate1="));

            (_, body) = await PostAsync("bob", "update/settings", $"{{\"permissionSettings\":[{{\"roleId\":\"{Reviewer}\",\"members\":[]}}]}}");
            // A refusal still comes back as a JSON body carrying code 401, which PostAsync can
            // read because it parses the body whatever the status.
            Assert.Equal(401, (int)body["code"]!);

            (_, body) = await PostAsync("bob", "roles/custom/evaluate", $"[\"{Reviewer}\"]");
            Assert.True((bool)body[Reviewer]!["isAuthorized"]!);
        }

        [Fact]
        public async Task Audit_category_follows_the_role_and_a_business_profile_role_needs_a_profile_id()
        {
            var roles = new[] { TenantAdministrator, BusinessProfileAdministrator, BusinessProfileViewer, AppInstanceAdministrator, Editor };
            // Joins one object per role, for example {"roleId":"<id1>"},{"roleId":"<id2>"}, so
            // every entry is sent without a members list.
            var settings = string.Join(",", roles.Select(r => $"{{\"roleId\":\"{r}\"}}"));
            var context = "{\"profileId\":\"9958a345-e919-4f57-b82d-671bb66f0c18\",\"appInstanceId\":\"2b7c9d1e-3f4a-4b5c-8d6e-7f8091a2b3c4\"}";

            var (_, body) = await PostAsync("alice", "update/settings", $"{{\"permissionSettings\":[{settings}],\"permissionContextParam\":{context}}}");
            Assert.True((bool)body["success"]!);

            var applied = (await ExampleHost.ServicesAsync()).GetRequiredService<RoleStore>().GetAppliedSettings();
            // Last picks the newest applied entry for each role, since the store can hold earlier
            // entries for the same role.
            var info = roles.Select(r => applied.Last(s => s.RoleId == Guid.Parse(r)).AuditLogUpdateInfo).ToList();
            Assert.Equal(new[] { "Tenant Administration", "Business Profile Administration", "Business Profile Administration", "App Instance Administration", "Permission Administration" }, info.Select(i => i.Category));
            // Index 1 is the Business Profile Administrator and index 3 the App Instance
            // Administrator, following the order of the roles array; their titles name the profile
            // and app instance given in the context.
            Assert.Equal("Permission for Business Profile 'Contoso GmbH' has been updated", info[1].Context.Title);
            Assert.Equal("Permission for app instance 'Startseite' has been updated", info[3].Context.Title);

            (_, body) = await PostAsync("alice", "update/settings", $"{{\"permissionSettings\":[{{\"roleId\":\"{BusinessProfileViewer}\"}}],\"permissionContextParam\":{{\"appInstanceId\":\"2b7c9d1e-3f4a-4b5c-8d6e-7f8091a2b3c4\"}}}}");
            // A business profile role with only an appInstanceId in the context is rejected, and
            // the missing profile id is reported in errorMessage.
            Assert.False((bool)body["success"]!);
            Assert.Contains("ProfileId is required", (string)body["errorMessage"]);
        }

        /// <summary>
        /// Builds the client from the user name plus "-token-key" and returns the response together
        /// with its body parsed as a JToken, so callers can index either an object or an array.
        /// </summary>
        private static async Task<(HttpResponseMessage, JToken)> PostAsync(string user, string path, string json)
        {
            using var client = await ExampleHost.ClientAsync($"{user}-token-key");
            var response = await client.PostAsync("/api/security/" + path, new StringContent(json, Encoding.UTF8, "application/json"));
            return (response, JToken.Parse(await response.Content.ReadAsStringAsync()));
        }
    }
}

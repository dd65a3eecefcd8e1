// Settings of the stand-ins in this folder, read from the "CalraraStandIns" section of the
// host's settings: the users, apps, app routes, roles, business profiles and app instances that
// the platform's remote services would know.
using Calrara.Fx.Models.Apps;
using Calrara.Fx.Models.BusinessProfiles;

namespace Calrara.Fx.Stubs
{
    public class StandInSettings
    {
        public const string SectionName = "CalraraStandIns";

        /// <summary>Token key -> identity of a signed-in user.</summary>
        public Dictionary<string, string> Users { get; set; } = new Dictionary<string, string>();

        /// <summary>Client id -> client secret of an app.</summary>
        public Dictionary<string, string> Apps { get; set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public List<string> PrimaryResources { get; set; } = new List<string>();

        public List<AppRouteSetting> AppRoutes { get; set; } = new List<AppRouteSetting>();

        public List<RoleSetting> Roles { get; set; } = new List<RoleSetting>();

        public List<BusinessProfile> BusinessProfiles { get; set; } = new List<BusinessProfile>();

        public List<AppInstance> AppInstances { get; set; } = new List<AppInstance>();
    }

    public class AppRouteSetting
    {
        public string Path { get; set; }
        public Guid AppInstanceId { get; set; }
        public bool AllowAnonymous { get; set; }
        public bool AllowMobileLogin { get; set; }
    }

    public class RoleSetting
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public List<string> Members { get; set; } = new List<string>();

        /// <summary>Roles whose members may change this role's members.</summary>
        public List<Guid> AdministratorRoleIds { get; set; } = new List<Guid>();
    }
}

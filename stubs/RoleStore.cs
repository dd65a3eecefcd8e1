// Part of the stand-in for the platform's permission service: the roles and their members, first
// read from the settings and then changed in memory by permission updates, which are kept with
// their audit-log info.
using Calrara.Fx.Models.Security;
using Microsoft.Extensions.Options;

namespace Calrara.Fx.Stubs
{
    public class RoleStore
    {
        private readonly object _lock = new object();
        private readonly Dictionary<Guid, RoleSetting> _roles;
        private readonly List<RolePermissionSetting> _applied = new List<RolePermissionSetting>();

        public RoleStore(IOptions<StandInSettings> settings)
        {
            _roles = settings.Value.Roles.ToDictionary(r => r.Id, r => new RoleSetting { Id = r.Id, Name = r.Name, Members = r.Members.ToList(), AdministratorRoleIds = r.AdministratorRoleIds.ToList() });
        }

        public RoleSetting Find(Guid roleId)
        {
            lock (_lock)
                return _roles.TryGetValue(roleId, out var role) ? new RoleSetting { Id = role.Id, Name = role.Name, Members = role.Members.ToList() } : null;
        }

        public bool IsMember(Guid roleId, string identity)
        {
            lock (_lock)
                return identity != null && _roles.TryGetValue(roleId, out var role) && role.Members.Contains(identity, StringComparer.OrdinalIgnoreCase);
        }

        public void SetMembers(Guid roleId, IEnumerable<string> members)
        {
            lock (_lock)
            {
                if (_roles.TryGetValue(roleId, out var role))
                    role.Members = members.ToList();
            }
        }

        /// <summary>True when the identity holds one of the roles that administer the role.</summary>
        public bool Administers(Guid roleId, string identity)
        {
            lock (_lock)
                return _roles.TryGetValue(roleId, out var role) && role.AdministratorRoleIds.Any(id => IsMember(id, identity));
        }

        /// <summary>Sets the role's members (unless the setting has none) and keeps the setting.</summary>
        public void Apply(RolePermissionSetting setting)
        {
            lock (_lock)
            {
                if (setting.Members != null)
                    SetMembers(setting.RoleId, setting.Members);
                _applied.Add(setting);
            }
        }

        /// <summary>The settings applied so far, with their audit-log info.</summary>
        public List<RolePermissionSetting> GetAppliedSettings()
        {
            lock (_lock)
                return _applied.ToList();
        }
    }
}

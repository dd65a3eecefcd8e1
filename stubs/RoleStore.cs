// Part of the stand-in for the platform's permission service: the roles and their members, first
// read from the settings and then changed in memory by permission updates.
using Microsoft.Extensions.Options;

namespace Calrara.Fx.Stubs
{
    public class RoleStore
    {
        private readonly object _lock = new object();
        private readonly Dictionary<Guid, RoleSetting> _roles;

        public RoleStore(IOptions<StandInSettings> settings)
        {
            _roles = settings.Value.Roles.ToDictionary(r => r.Id, r => new RoleSetting { Id = r.Id, Name = r.Name, Members = r.Members.ToList() });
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
    }
}

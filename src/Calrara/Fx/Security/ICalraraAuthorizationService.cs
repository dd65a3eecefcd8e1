using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Calrara.Fx.Models.Security;

namespace Calrara.Fx.Security
{
    /// <summary>
    /// Evaluates roles for the current user.
    /// </summary>
    public interface ICalraraAuthorizationService
    {
        /// <summary>
        /// Evaluates the roles; the result may hold more roles than asked for.
        /// </summary>
        ValueTask<Dictionary<Guid, RoleEvaluationResult>> GetAuthorizedRolesAsync(Guid[] roleIds);
    }
}

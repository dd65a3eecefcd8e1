namespace Calrara.Fx.Models.Security
{
    /// <summary>
    /// Result of evaluating a role for the current user.
    /// </summary>
    public class RoleEvaluationResult
    {
        /// <summary>
        /// True when the current user holds the role.
        /// </summary>
        public bool IsAuthorized { get; set; }
    }
}

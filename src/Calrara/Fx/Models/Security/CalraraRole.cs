using System;

namespace Calrara.Fx.Models.Security
{
    /// <summary>
    /// A security role.
    /// </summary>
    public class CalraraRole
    {
        /// <summary>
        /// Id of the role.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Name of the role.
        /// </summary>
        public string Name { get; set; }
    }
}

namespace Calrara.Fx.Models.Security
{
    /// <summary>
    /// The token stored for a user session.
    /// </summary>
    public class CalraraToken
    {
        /// <summary>
        /// Key of the session token.
        /// </summary>
        public string TokenKey { get; set; }

        /// <summary>
        /// True when the token is meant for development use (its cookie is then readable by
        /// scripts).
        /// </summary>
        public bool ForDevIntent { get; set; }

        /// <summary>
        /// Returns a shallow copy of this token.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}

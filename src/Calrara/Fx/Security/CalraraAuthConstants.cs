namespace Calrara.Fx.Security
{
    /// <summary>
    /// Names used by Calrara authentication.
    /// </summary>
    public static class CalraraAuthConstants
    {
        /// <summary>
        /// Name of the request parameter (route value, query, context cookie or header) carrying
        /// the app instance id.
        /// </summary>
        public static string AppInstanceId { get; } = "AppInstanceId";

        /// <summary>
        /// Query parameter names of the authentication endpoints.
        /// </summary>
        public static class RestQueryParameter
        {
            /// <summary>
            /// Where to return after login.
            /// </summary>
            public static string RedirectUrl { get; } = "redirectUrl";
        }

        /// <summary>
        /// Relative paths of the authentication endpoints.
        /// </summary>
        public static class RestRelativePath
        {
            /// <summary>
            /// Azure AD login for Microsoft Teams single sign-on.
            /// </summary>
            public static string AzureAdLoginMsTeamsRedirect { get; } = "/api/auth/azuread/login/msteams/redirect";
        }
    }
}

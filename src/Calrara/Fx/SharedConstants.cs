namespace Calrara.Fx
{
    /// <summary>
    /// Values shared across the Calrara services: well-known service ids, environment variable
    /// names, paths and security names.
    /// </summary>
    public static class SharedConstants
    {
        /// <summary>
        /// Well-known Calrara services.
        /// </summary>
        public static class CalraraServices
        {
            /// <summary>
            /// Services of the Calrara product itself.
            /// </summary>
            public static class Calrara
            {
                /// <summary>
                /// The Calrara web app service.
                /// </summary>
                public static class WebApp
                {
                    /// <summary>
                    /// Service id of the Calrara web app.
                    /// </summary>
                    public static global::System.Guid Id { get; } = new global::System.Guid("5d6edf8a-3cce-4cce-b834-b94b32763d44");
                }
            }
        }

        /// <summary>
        /// Names of environment variables read by the services.
        /// </summary>
        public static class EnvironmentVariables
        {
            /// <summary>
            /// Application Insights settings.
            /// </summary>
            public static class ApplicationInsights
            {
                /// <summary>
                /// Holds the instrumentation key; telemetry is only added when it is set.
                /// </summary>
                public static string InstrumentationKey { get; } = "APPINSIGHTS_INSTRUMENTATIONKEY";
            }

            /// <summary>
            /// ASP.NET Core settings.
            /// </summary>
            public static class AspNetCore
            {
                /// <summary>
                /// The hosting environment.
                /// </summary>
                public static class Environment
                {
                    /// <summary>
                    /// Name of the variable holding the hosting environment name.
                    /// </summary>
                    public static string EnvironmentVariableName { get; } = "ASPNETCORE_ENVIRONMENT";
                }
            }

            /// <summary>
            /// Information about the running Calrara service.
            /// </summary>
            public static class CalraraServiceInfo
            {
                /// <summary>
                /// The id of the running service.
                /// </summary>
                public static class ServiceId
                {
                    /// <summary>
                    /// Name of the variable holding the running service's id.
                    /// </summary>
                    public static string EnvironmentVariableName { get; } = "CALRARA_SERVICE_ID";
                }
            }
        }

        /// <summary>
        /// File system paths.
        /// </summary>
        public static class Paths
        {
            /// <summary>
            /// Paths of the Calrara web app service.
            /// </summary>
            public static class CalraraWebAppService
            {
                /// <summary>
                /// Output folders of the build.
                /// </summary>
                public static class OutPut
                {
                    /// <summary>
                    /// Full path of the web root's calrara/dist/bundles folder; the host's content root is the current directory.
                    /// </summary>
                    public static string BundleDistributionPath => global::System.IO.Path.GetFullPath(global::System.IO.Path.Combine("wwwroot", "calrara", "dist", "bundles"));
                }
            }
        }

        /// <summary>
        /// Security related names.
        /// </summary>
        public static class Security
        {
            /// <summary>
            /// Token key and user name used for anonymous users.
            /// </summary>
            public static string AnonymousUserName { get; } = "Anonymous";
        }
    }
}

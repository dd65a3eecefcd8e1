using Microsoft.Extensions.Logging;

namespace Calrara.Fx.Logging.Extensions
{
    public static class CalraraLoggingBuilderExtensions
    {
        /// <summary>
        /// With enable set, the host's providers are replaced by the console provider alone;
        /// otherwise the host keeps its default providers.
        /// </summary>
        public static ILoggingBuilder UseCalraraLogging(this ILoggingBuilder loggingBuilder, bool enable)
        {
            if (enable)
            {
                loggingBuilder.ClearProviders();
                loggingBuilder.AddConsole();
            }
            return loggingBuilder;
        }
    }
}

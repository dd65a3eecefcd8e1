namespace Microsoft.Extensions.Configuration
{
    public static class CalraraConfigurationBuilderExtensions
    {
        /// <summary>
        /// Adds the sources shared by every Calrara host: the process's environment variables, which
        /// carry the platform's settings (see SharedConstants.EnvironmentVariables).
        /// </summary>
        public static IConfigurationBuilder DoCalraraConfigurations(this IConfigurationBuilder configurationBuilder)
        {
            return configurationBuilder.AddEnvironmentVariables();
        }
    }
}

using Calrara.Fx.Users;

namespace Calrara.Fx.HostConfiguration.ConfiguredImplementations
{
    /// <summary>
    /// The implementations that authentication needs from the host.
    /// </summary>
    public interface IFxAuthenticationRequiredImplementations
    {
        /// <summary>
        /// Registers the provider of the current request's token, as <see cref="ICalraraUserTokenProvider"/> and
        /// <see cref="IEncryptionUserTokenProvider"/>.
        /// </summary>
        IFxAuthenticationRequiredImplementations AddUserTokenProvider<TUserTokenProvider>() where TUserTokenProvider : class, ICalraraUserTokenProvider, IEncryptionUserTokenProvider;
    }
}

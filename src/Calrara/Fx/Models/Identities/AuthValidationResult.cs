namespace Calrara.Fx.Models.Identities
{
    /// <summary>
    /// Result of an authentication attempt: an AuthValidationSuccessResult or an
    /// AuthValidationFailedResult.
    /// </summary>
    public class AuthValidationResult
    {
    }
}

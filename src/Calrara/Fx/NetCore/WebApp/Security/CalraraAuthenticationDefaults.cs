namespace Calrara.Fx.NetCore.WebApp.Security
{
  /// <summary>
  /// Claim options
  /// </summary>
  public static class CalraraAuthenticationDefaults
  {
    /// <summary>
    /// The Calrara cookie name 
    /// </summary>
    public const string CalraraTokenCookie = "CalraraTokenCookie";
  }
}

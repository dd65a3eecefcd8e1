namespace Calrara.Fx.Models.Shared
{
    /// <summary>
    /// Body of every API response: success flag, code and error message.
    /// </summary>
    public class ApiResponse
    {
        /// <summary>
        /// True when the call succeeded.
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// Result code.
        /// </summary>
        public ApiResponseCodes Code { get; set; }

        /// <summary>
        /// Error message when the call failed.
        /// </summary>
        public string ErrorMessage { get; set; }
    }
}

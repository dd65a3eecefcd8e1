namespace Calrara.Fx.Models.Shared
{
    /// <summary>
    /// Result codes of API responses; values follow the matching HTTP status codes.
    /// </summary>
    public enum ApiResponseCodes
    {
        /// <summary>
        /// The call succeeded.
        /// </summary>
        Success = 200,

        /// <summary>
        /// Required data was missing or failed validation.
        /// </summary>
        BadRequest_MissingData_ValidationFailed = 400,

        /// <summary>
        /// The caller is not allowed to do this.
        /// </summary>
        Unauthorized = 401,

        /// <summary>
        /// The call failed with an error.
        /// </summary>
        InternalServerError = 500
    }
}

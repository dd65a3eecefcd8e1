namespace Calrara.Fx.Models.Shared
{
    /// <summary>
    /// API response carrying data.
    /// </summary>
    public class ApiResponse<T> : ApiResponse
    {
        /// <summary>
        /// The data of a successful call.
        /// </summary>
        public T Data { get; set; }
    }
}

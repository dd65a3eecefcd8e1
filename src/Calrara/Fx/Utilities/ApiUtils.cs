using System;
using Calrara.Fx.Models.Shared;

namespace Calrara.Fx.Utilities
{
    /// <summary>
    /// Builds the ApiResponse bodies returned by the API controllers.
    /// </summary>
    public static class ApiUtils
    {
        private const string UnauthorizedMessage = "Unauthorized";

        /// <summary>
        /// A successful response carrying data.
        /// </summary>
        public static ApiResponse<T> CreateSuccessResponse<T>(T data)
        {
            return new ApiResponse<T>
            {
                Success = true,
                Code = ApiResponseCodes.Success,
                Data = data
            };
        }

        /// <summary>
        /// A successful response without data.
        /// </summary>
        public static ApiResponse CreateSuccessResponse()
        {
            return new ApiResponse
            {
                Success = true,
                Code = ApiResponseCodes.Success
            };
        }

        /// <summary>
        /// A failed response carrying the exception's message.
        /// </summary>
        public static ApiResponse<T> CreateErrorResponse<T>(Exception exception)
        {
            return new ApiResponse<T>
            {
                Success = false,
                Code = ApiResponseCodes.InternalServerError,
                ErrorMessage = exception?.Message
            };
        }

        /// <summary>
        /// A failed response carrying the exception's message.
        /// </summary>
        public static ApiResponse CreateErrorResponse(Exception exception)
        {
            return CreateErrorResponse(exception?.Message, ApiResponseCodes.InternalServerError);
        }

        /// <summary>
        /// A failed response with the given message and code.
        /// </summary>
        public static ApiResponse CreateErrorResponse(string message, ApiResponseCodes code)
        {
            return new ApiResponse
            {
                Success = false,
                Code = code,
                ErrorMessage = message
            };
        }

        /// <summary>
        /// A failed response telling the caller it is not allowed.
        /// </summary>
        public static ApiResponse<T> CreateUnauthorizedResponse<T>()
        {
            return new ApiResponse<T>
            {
                Success = false,
                Code = ApiResponseCodes.Unauthorized,
                ErrorMessage = UnauthorizedMessage
            };
        }

        /// <summary>
        /// A failed response telling the caller it is not allowed.
        /// </summary>
        public static ApiResponse CreateUnauthorizedResponse()
        {
            return CreateErrorResponse(UnauthorizedMessage, ApiResponseCodes.Unauthorized);
        }
    }
}

/*
 * Provides authorized endpoints for reading and changing queryable enterprise property mappings,
 * all delegating to the queryable property service and wrapping results in ApiResponse objects.
 * The two reads need only an authenticated user. Add, remove and the mapping-table check also go
 * through EnsureUserAuthorizedAsync, which asks the service whether the current caller may manage
 * these properties before running the work. Every action catches exceptions, logs them and returns
 * an error response, so failures never surface as raw HTTP errors.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Calrara.Fx.Models.EnterpriseProperties;
using Calrara.Fx.NetCore.EnterpriseProperties.Services;
using Calrara.Fx.NetCore.EnterpriseProperties.Entities;
using Calrara.Fx.Models.Shared;
using Calrara.Fx.Utilities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Calrara.Fx.NetCore.WebApp.Controllers
{
    public class CalraraQueryablePropertiesController : Controller
    {
        public ILogger<CalraraQueryablePropertiesController> Logger { get; }
        public IQueryableEnterprisePropertyService QueryablePropertiesService { get; }

        public CalraraQueryablePropertiesController(
            ILogger<CalraraQueryablePropertiesController> logger, 
            IQueryableEnterprisePropertyService queryablePropertiesService)
        {
            this.Logger = logger;
            this.QueryablePropertiesService = queryablePropertiesService;
        }

        /// <summary>
        /// There is no manage check here, so any authenticated caller can list the mappings for the
        /// given tableName.
        /// </summary>
        [HttpGet]
        [Route("api/queryableproperties/computed")]
        [Authorize]
        public async ValueTask<ApiResponse<IList<QueryableEnterprisePropertyMapping>>> GetAllQueryableEnterpriseProperties(string tableName)
        {
            try
            {
                // Whatever list the service returns for tableName is passed back unchanged inside
                // a success response.
                var response = await this.QueryablePropertiesService.GetQueryableEnterprisePropertiesAsync(tableName);
                return ApiUtils.CreateSuccessResponse(response);
            }
            catch (Exception e)
            {
                this.Logger.LogError(e, e.Message);
                return ApiUtils.CreateErrorResponse<IList<QueryableEnterprisePropertyMapping>>(e);
            }
        }

        [HttpPost]
        [Route("api/queryableproperties/remove")]
        [Authorize]
        public async ValueTask<ApiResponse<QueryableEnterprisePropertyMapping>> RemoveQueryableEnterpriseProperty([FromBody] QueryableEnterprisePropertyMapping property)
        {
            try
            {
                // The lambda returns the single-mapping response type, which selects the matching
                // EnsureUserAuthorizedAsync overload. If the caller may not manage properties, the
                // removal never runs and an unauthorized response is returned.
                return await EnsureUserAuthorizedAsync(async () =>
                {
                    var response = await this.QueryablePropertiesService.RemoveQueryableEnterprisePropertyAsync(property);
                    return ApiUtils.CreateSuccessResponse(response);
                });
            }
            catch (Exception e)
            {
                this.Logger.LogError(e, e.Message);
                return ApiUtils.CreateErrorResponse<QueryableEnterprisePropertyMapping>(e);
            }
        }

        [HttpPost]
        [Route("api/queryableproperties/add")]
        [Authorize]
        public async ValueTask<ApiResponse<IList<QueryableEnterprisePropertyMapping>>> AddQueryableEnterpriseProperties([FromBody] QueryableEnterprisePropertyMapping[] properties)
        {

            try
            {
                // The whole array is added in one service call, and the resulting list comes back
                // only when the manage check passes.
                return await EnsureUserAuthorizedAsync(async () =>
                {
                    var response = await this.QueryablePropertiesService.AddQueryableEnterprisePropertiesAsync(properties);
                    return ApiUtils.CreateSuccessResponse(response);
                });
            }
            catch (Exception e)
            {
                this.Logger.LogError(e, e.Message);
                return ApiUtils.CreateErrorResponse<IList<QueryableEnterprisePropertyMapping>>(e);
            }
        }

        [HttpPost]
        [Route("api/queryableproperties/mappings/exists")]
        [Authorize]
        public async ValueTask<ApiResponse> IsMappingTableCreatedAsync()
        {
            try
            {
                return await EnsureUserAuthorizedAsync(async () =>
                {
                    // The response carries no payload. It counts as success whenever the service
                    // call completes without throwing.
                    await this.QueryablePropertiesService.IsMappingTableCreatedAsync();
                    return ApiUtils.CreateSuccessResponse();
                });
            }
            catch (Exception e)
            {
                this.Logger.LogError(e, e.Message);
                return ApiUtils.CreateErrorResponse(e);
            }
        }

        [HttpGet]
        [Route("api/queryableproperties/definition")]
        [Authorize]
        public async ValueTask<ApiResponse<IList<EnterprisePropertyDefinition>>> GetQueryablePropertyDefinitions(string tableName)
        {
            try
            {
                // Like the computed read, this needs only an authenticated user, with no manage
                // check.
                var response = await this.QueryablePropertiesService.GetQueryableEnterprisePropertyDefinitionsAsync(tableName);
                return ApiUtils.CreateSuccessResponse(response);
            }
            catch (Exception e)
            {
                this.Logger.LogError(e, e.Message);
                return ApiUtils.CreateErrorResponse<IList<EnterprisePropertyDefinition>>(e);
            }
        }
        /// <summary>
        /// The three overloads differ only in response type, so each action receives an
        /// unauthorized response of its own type. An exception from the permission check propagates
        /// to the calling action's catch and becomes an error response.
        /// </summary>
        private async ValueTask<ApiResponse> EnsureUserAuthorizedAsync(Func<ValueTask<ApiResponse>> successFunc)
        {
            if (await this.QueryablePropertiesService.CanManageQueryablePropertiesAsync())
            {
                return await successFunc();
            }

            return ApiUtils.CreateUnauthorizedResponse();
        }

        /// <summary>
        /// Used by the remove action. The manage check runs before the callback, so the callback is
        /// never invoked for a caller who is refused.
        /// </summary>
        private async ValueTask<ApiResponse<QueryableEnterprisePropertyMapping>> EnsureUserAuthorizedAsync(Func<ValueTask<ApiResponse<QueryableEnterprisePropertyMapping>>> successFunc)
        {
            if (await this.QueryablePropertiesService.CanManageQueryablePropertiesAsync())
            {
                return await successFunc();
            }

            return ApiUtils.CreateUnauthorizedResponse<QueryableEnterprisePropertyMapping>();
        }

        /// <summary>
        /// Used by the add action. The permission check runs once per request, before any mapping
        /// in the array is written.
        /// </summary>
        private async ValueTask<ApiResponse<IList<QueryableEnterprisePropertyMapping>>> EnsureUserAuthorizedAsync(Func<ValueTask<ApiResponse<IList<QueryableEnterprisePropertyMapping>>>> successFunc)
        {
            if (await this.QueryablePropertiesService.CanManageQueryablePropertiesAsync())
            {
                return await successFunc();
            }

            return ApiUtils.CreateUnauthorizedResponse<IList<QueryableEnterprisePropertyMapping>>();
        }
    }
}

/*
 * Serves one versioned data type over HTTP through a generic controller closed over
 * TVersionedDataType. Each action hands its bound input straight to the matching versioned-data
 * service method and wraps the outcome in an ApiResponse. On success the response carries the
 * service result; on failure the exception message is logged and an error response is returned
 * instead. The write actions return either checked-out or versioned data as the service gives it.
 * The read actions return version lists, single versions, version information and latest
 * references. The new() constraint exists so the test action can build an instance and read its
 * DataTypeId.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Calrara.Fx.Models.Shared;
using Calrara.Fx.Models.VersionedData;
using Calrara.Fx.NetCore.VersionedData;
using Calrara.Fx.NetCore.VersionedData.HttpContract.VersionedDataService;
using Calrara.Fx.Utilities;

namespace Calrara.Fx.NetCore.WebApp.Controllers;

[Route("api/omniaversioneddata")]
public class VersionedDataController<TVersionedDataType>(
    IVersionedDataService<TVersionedDataType> versionedDataService,
    ILogger<VersionedDataController<TVersionedDataType>> logger
) :
    ControllerBase,
    Interface<TVersionedDataType>
    where TVersionedDataType : DataToVersion, new()
{
    /// <summary>
    /// The service is closed over the same type argument as the controller, so every call made
    /// through it handles that one data type.
    /// </summary>
    private IVersionedDataService<TVersionedDataType> VersionedDataService { get; } = versionedDataService;
    private ILogger<VersionedDataController<TVersionedDataType>> Logger { get; } = logger;

    [HttpPost]
    [Route("create")]
    public async ValueTask<ApiResponse<ICheckedoutVersionedData<TVersionedDataType>>> CreateAsync([FromBody] TVersionedDataType data)
    {
        try
        {
            // Exceptions never leave this action; they become an error ApiResponse, so callers
            // read failure from the response body. Only e.Message is logged here, not the stack
            // trace, and every action below follows the same pattern.
            return ApiUtils.CreateSuccessResponse<ICheckedoutVersionedData<TVersionedDataType>>(await this.VersionedDataService.CreateAsync(data));
        }
        catch (Exception e)
        {
            this.Logger.LogError(e, "{ErrorMessage}", e.Message);
            return ApiUtils.CreateErrorResponse<ICheckedoutVersionedData<TVersionedDataType>>(e);
        }
    }

    [HttpPost]
    [Route("update")]
    public async ValueTask<ApiResponse<ICheckedoutVersionedData<TVersionedDataType>>> UpdateAsync([FromBody] ICheckedoutVersionedData<TVersionedDataType> versionToUpdate)
    {
        try
        {
            // Update takes and returns the checked-out form, matching what create and check-out
            // return, so a client can chain them.
            return ApiUtils.CreateSuccessResponse<ICheckedoutVersionedData<TVersionedDataType>>(await this.VersionedDataService.UpdateAsync(versionToUpdate));
        }
        catch (Exception e)
        {
            this.Logger.LogError(e, "{ErrorMessage}", e.Message);
            return ApiUtils.CreateErrorResponse<ICheckedoutVersionedData<TVersionedDataType>>(e);
        }
    }

    [HttpPost]
    [Route("checkin")]
    public async ValueTask<ApiResponse<IVersionedData<TVersionedDataType>>> CheckInAsync([FromBody] ICheckedoutVersionedData<TVersionedDataType> versionToCheckIn)
    {
        try
        {
            // Check-in, discard and publish return IVersionedData rather than the checked-out form
            // returned by create, update and check-out.
            return ApiUtils.CreateSuccessResponse<IVersionedData<TVersionedDataType>>(await this.VersionedDataService.CheckInAsync(versionToCheckIn));
        }
        catch (Exception e)
        {
            this.Logger.LogError(e, "{ErrorMessage}", e.Message);
            return ApiUtils.CreateErrorResponse<IVersionedData<TVersionedDataType>>(e);
        }
    }

    [HttpPost]
    [Route("discard")]
    public async ValueTask<ApiResponse<IVersionedData<TVersionedDataType>>> DiscardAsync([FromBody] ICheckedoutVersionedData<TVersionedDataType> versionToDiscard)
    {
        try
        {
            return ApiUtils.CreateSuccessResponse<IVersionedData<TVersionedDataType>>(await this.VersionedDataService.DiscardAsync(versionToDiscard));
        }
        catch (Exception e)
        {
            this.Logger.LogError(e, "{ErrorMessage}", e.Message);
            return ApiUtils.CreateErrorResponse<IVersionedData<TVersionedDataType>>(e);
        }
    }

    [HttpPost]
    [Route("publish")]
    public async ValueTask<ApiResponse<IVersionedData<TVersionedDataType>>> PublishAsync([FromBody] IVersionedData<TVersionedDataType> versionToPublish)
    {
        try
        {
            return ApiUtils.CreateSuccessResponse<IVersionedData<TVersionedDataType>>(await this.VersionedDataService.PublishAsync(versionToPublish));
        }
        catch (Exception e)
        {
            this.Logger.LogError(e, "{ErrorMessage}", e.Message);
            return ApiUtils.CreateErrorResponse<IVersionedData<TVersionedDataType>>(e);
        }
    }

    [HttpPost]
    [Route("checkout")]
    public async ValueTask<ApiResponse<ICheckedoutVersionedData<TVersionedDataType>>> CheckOutAsync([FromBody] VersionedData.HttpContract.CheckoutRequest checkoutRequest)
    {
        try
        {
            // Only DataIdentifier and TakeOver are read from the request body; what TakeOver
            // changes is decided by the service.
            return ApiUtils.CreateSuccessResponse<ICheckedoutVersionedData<TVersionedDataType>>(await this.VersionedDataService.CheckOutAsync(checkoutRequest.DataIdentifier, checkoutRequest.TakeOver));
        }
        catch (Exception e)
        {
            this.Logger.LogError(e, "{ErrorMessage}", e.Message);
            return ApiUtils.CreateErrorResponse<ICheckedoutVersionedData<TVersionedDataType>>(e);
        }
    }

    [HttpPost]
    [Route("get")]
    public async ValueTask<ApiResponse<IList<IVersionedData<TVersionedDataType>>>> GetDataAsync([FromBody] IVersionedDataIdentifier dataIdentifier)
    {
        try
        {
            // The POST route "get" returns a list of versions for an identifier. The GET overload
            // below returns a single version for one reference.
            return ApiUtils.CreateSuccessResponse<IList<IVersionedData<TVersionedDataType>>>(await this.VersionedDataService.GetDataAsync(dataIdentifier));
        }
        catch (Exception e)
        {
            this.Logger.LogError(e, "{ErrorMessage}", e.Message);
            return ApiUtils.CreateErrorResponse<IList<IVersionedData<TVersionedDataType>>>(e);
        }
    }

    [HttpGet]
    [Route("getbyref")]
    public async ValueTask<ApiResponse<IVersionedData<TVersionedDataType>>> GetDataAsync(int versionId, Guid calraraServiceId, Guid dataTypeId)
    {
        try
        {
            // The three query-string values are combined into one VersionReference, which names a
            // single version of one data type in one service.
            var versionReference = new VersionReference(versionId, calraraServiceId, dataTypeId);
            var versionedData = await this.VersionedDataService.GetDataAsync(versionReference);

            return ApiUtils.CreateSuccessResponse<IVersionedData<TVersionedDataType>>(versionedData);
        }
        catch (Exception e)
        {
            this.Logger.LogError(e, "{ErrorMessage}", e.Message);
            return ApiUtils.CreateErrorResponse<IVersionedData<TVersionedDataType>>(e);
        }
    }

    [HttpGet]
    [Route("test")]
    public ValueTask<ApiResponse<string>> GetByVersionReference()
    {
        try
        {
            // There is no awaited work, so the result is wrapped with ValueTask.FromResult. The
            // try still covers the TVersionedDataType constructor and its DataTypeId getter, which
            // both run on this line.
            return ValueTask.FromResult(ApiUtils.CreateSuccessResponse<string>($"testresponsedata for dattype id:{new TVersionedDataType().DataTypeId}, which is {typeof(TVersionedDataType).Name}"));
        }
        catch (Exception e)
        {
            this.Logger.LogError(e, "{ErrorMessage}", e.Message);
            return ValueTask.FromResult(ApiUtils.CreateErrorResponse<string>(e));
        }
    }

    [HttpPost]
    [Route("getversioninfo")]
    public async ValueTask<ApiResponse<IList<IVersionInformation>>> GetAsync([FromBody] IVersionedDataIdentifier dataIdentifier)
    {
        try
        {
            // This route returns version information entries for the identifier, not the versioned
            // data itself.
            return ApiUtils.CreateSuccessResponse<IList<IVersionInformation>>(await this.VersionedDataService.GetAsync(dataIdentifier));
        }
        catch (Exception e)
        {
            this.Logger.LogError(e, "{ErrorMessage}", e.Message);
            return ApiUtils.CreateErrorResponse<IList<IVersionInformation>>(e);
        }
    }

    /// <summary>
    /// The identifiers are copied to an array before the service call. The result is keyed by string.
    /// </summary>
    [HttpPost]
    [Route("getlatestpublishedversionrefs")]
    public async ValueTask<ApiResponse<IDictionary<string, IVersionReference>>> GetLatestPublishedAsync([FromBody] IList<IVersionedDataIdentifier> dataIdentifiers)
    {
        try
        {
            return ApiUtils.CreateSuccessResponse<IDictionary<string, IVersionReference>>(await this.VersionedDataService.GetLatestPublishedAsync(dataIdentifiers.ToArray()));
        }
        catch (Exception e)
        {
            this.Logger.LogError(e, "{ErrorMessage}", e.Message);
            return ApiUtils.CreateErrorResponse<IDictionary<string, IVersionReference>>(e);
        }
    }

    [HttpPost]
    [Route("getlatestversionref")]
    public async ValueTask<ApiResponse<LatestReferenceResponse>> GetLatestAsync([FromBody] IVersionedDataIdentifier dataIdentifier)
    {
        try
        {
            // The service result is read once, and its four latest fields are copied into a new
            // LatestReferenceResponse. If the service returns null, reading its properties throws,
            // and the catch turns that into an error response.
            var data = await this.VersionedDataService.GetLatestAsync(dataIdentifier);

            return ApiUtils.CreateSuccessResponse(new LatestReferenceResponse
            {
                LatestCheckedoutByMe = data.LatestCheckedoutByMe,
                LatestCheckedout = data.LatestCheckedout,
                LatestDraft = data.LatestDraft,
                LatestPublished = data.LatestPublished
            });
        }
        catch (Exception e)
        {
            this.Logger.LogError(e, "{ErrorMessage}", e.Message);
            return ApiUtils.CreateErrorResponse<LatestReferenceResponse>(e);
        }
    }

    [HttpPost]
    [Route("getlatest")]
    public async ValueTask<ApiResponse<LatestDataResponse<TVersionedDataType>>> GetLatestDataAsync([FromBody] IVersionedDataIdentifier dataIdentifier)
    {
        try
        {
            // Same copying as GetLatestAsync, but into LatestDataResponse, which is generic over
            // TVersionedDataType. A null service result is handled the same way, through the
            // catch.
            var data = await this.VersionedDataService.GetLatestDataAsync(dataIdentifier);
            return ApiUtils.CreateSuccessResponse(new LatestDataResponse<TVersionedDataType>
            {
                LatestCheckedoutByMe = data.LatestCheckedoutByMe,
                LatestCheckedout = data.LatestCheckedout,
                LatestDraft = data.LatestDraft,
                LatestPublished = data.LatestPublished
            });
        }
        catch (Exception e)
        {
            this.Logger.LogError(e, "{ErrorMessage}", e.Message);
            return ApiUtils.CreateErrorResponse<LatestDataResponse<TVersionedDataType>>(e);
        }
    }

    [HttpPost]
    [Route("delete")]
    public async ValueTask<ApiResponse<IList<IVersionInformation>>> DeleteAsync([FromBody] IVersionedDataIdentifier dataIdentifier)
    {
        try
        {
            // The version information list returned by the service for the deleted identifier is
            // passed back unchanged.
            return ApiUtils.CreateSuccessResponse<IList<IVersionInformation>>(await this.VersionedDataService.DeleteAsync(dataIdentifier));
        }
        catch (Exception e)
        {
            this.Logger.LogError(e, "{ErrorMessage}", e.Message);
            return ApiUtils.CreateErrorResponse<IList<IVersionInformation>>(e);
        }
    }
}

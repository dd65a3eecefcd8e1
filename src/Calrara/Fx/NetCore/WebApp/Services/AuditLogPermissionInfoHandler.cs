/*
 * Builds the audit-log entry written when a role's permissions change. UpdateAuditLogInfo stores
 * the context parameter, picks a branch by the role's id, and returns a category plus a context
 * object. The business-profile and app-instance branches look up their target through a service
 * and resolve its multilingual name with MultilingualHelper before building the title. Those
 * branches throw when the required id is missing or the target does not exist, so the caller gets
 * no entry in that case.
 */
using System;
using System.Threading.Tasks;
using Calrara.Fx.BusinessProfiles;
using Calrara.Fx.Models.AuditLogs;
using Calrara.Fx.Models.BusinessProfiles;
using Calrara.Fx.Models.Extensions;
using Calrara.Fx.Models.Security;
using Calrara.Fx.Apps;
using Calrara.Fx.Models.Apps;
using Calrara.Fx.Models.Security.AuditLogs;
using System.Diagnostics.CodeAnalysis;
using Calrara.Fx.MultilingualTexts;
using Newtonsoft.Json.Linq;

namespace Calrara.Fx.NetCore.WebApp.Services
{
    public class AuditLogPermissionInfoHandler : IAuditLogPermissionInfoService
    {
        public AuditLogPermissionInfoHandler(
            IBusinessProfilesService businessProfilesService,
            IAppService appService,
            IMultilingualHelper multilingualHelper
        )
        {
            BusinessProfilesService = businessProfilesService;
            AppService = appService;
            MultilingualHelper = multilingualHelper;
        }

        public IBusinessProfilesService BusinessProfilesService { get; }
        public IAppService AppService { get; }
        /// <summary>
        /// Each UpdateAuditLogInfo call sets this, and the async helpers read their profile or
        /// app-instance id from it.
        /// </summary>
        public PermissionContextParam ContextParam { get; set; }
        public IMultilingualHelper MultilingualHelper { get; }

        public async ValueTask<AuditLogUpdateInfo> UpdateAuditLogInfo(PermissionContextParam contextParam, CalraraRole role)
        {
            // This assignment must come before the branch, because GetBusinessProfileContextAsync
            // and GetAppInstanceContextAsync read ContextParam instead of taking it as a
            // parameter.
            ContextParam = contextParam;

            // Retrieve the context
            switch(role.Id.ToString()){
                // Guid.ToString() gives lowercase hyphenated text, so each case label must be
                // written in that form to match. Any other id falls through to default.
                case "67daa6ca-168e-458f-96c8-4162b77fc99f": //Tenant Administrator
                    var tenantContext = GetTenantContext(role);
                    return new AuditLogUpdateInfo
                    {
                        Context = tenantContext as AuditLogContext,
                        Category = "Tenant Administration"
                    };

                case "64562087-f391-4244-a70b-81fcdbc2cc64": //Business Profile Administrator
                case "cffcab14-085f-4add-83fa-ac078e680ee3": //Business Profile Viewer
                    var bpContext = await GetBusinessProfileContextAsync(role); 
                    return new AuditLogUpdateInfo
                    {
                        Context = bpContext as AuditLogContext,
                        Category = "Business Profile Administration"
                    };

                case "f17d076c-d46b-43fd-94e2-e664dd43ed92": //App Instance Administrator
                    var appInstanceContext = await GetAppInstanceContextAsync(role);
                    return new AuditLogUpdateInfo
                    {
                        Context = appInstanceContext as AuditLogContext,
                        Category = "App Instance Administration"
                    };

                // Any role id not listed above lands here with the generic permission category.
                default:
                    var defaultContext = GetDefaultContext(role);
                    return new AuditLogUpdateInfo
                    {
                        Context = defaultContext as AuditLogContext,
                        Category = "Permission Administration"
                    };
            }
            
        }

        /// <summary>
        /// Title example: a role named Editors gives 'Role Editors has been updated'. No lookup is
        /// needed, so this method stays synchronous.
        /// </summary>
        private PermissionAuditLogContext GetDefaultContext(CalraraRole role)
        {
            var context = new PermissionAuditLogContext {
                    Title = "Role " + role.Name + " has been updated",
                    RoleId = role.Id
                };
            return context;
        }

        private PermissionAuditLogContext GetTenantContext(CalraraRole role)
        {
            var context = new PermissionAuditLogContext {
                    Title = "Role " + role.Name + " has been updated",
                    RoleId = role.Id
                };
            return context;
        }
        
        private async ValueTask<BusinessProfileAuditLogContext> GetBusinessProfileContextAsync(CalraraRole role)
        {
            // A null result from CastTo means there is no usable business-profile parameter, and
            // the method stops with an exception.
            var bpInfo = ContextParam.CastTo<PermissionContextParam, BusinessProfileContextParam>();
            
            if (bpInfo == null)
            {
                // Raise an Exception because ProfileId is required
                throw new Exception("ProfileId is required in AuditLogPermissionInfoHandler");
            }

            // Looks the profile up by ProfileId. A null result means no such profile exists, and
            // the check below turns it into an exception.
            BusinessProfile businessProfile = await BusinessProfilesService.GetByIdAsync(bpInfo.ProfileId);

            if (businessProfile == null)
            {
                throw new Exception($"BusinessProfile not found for Id {bpInfo.ProfileId}");
            }

            // Resolves the profile's multilingual name to a single string, passing the profile id
            // as the second argument. For example, 'Sales' gives "Permission for Business Profile
            // 'Sales' has been updated".
            string bpName = await MultilingualHelper.GetDafaultValue(businessProfile.Name, businessProfile.Id);  
            
            var context = new BusinessProfileAuditLogContext 
                { 
                    Title = "Permission for Business Profile '" + bpName + "' has been updated",
                    ProfileId = businessProfile.Id, 
                    RoleId = role.Id 
                };

            return context;
        }

         private async ValueTask<AppInstanceAuditLogContext> GetAppInstanceContextAsync(CalraraRole role)
        {
            var appInstanceInfo = ContextParam.CastTo<PermissionContextParam, AppInstanceContextParam>();
            
            // Both a failed cast and an empty Guid are rejected before any service call is made.
            if (appInstanceInfo == null || appInstanceInfo.AppInstanceId == Guid.Empty)
            {
                // Raise an Exception because AppInstanceId is required
                throw new Exception("AppInstanceId is required in AuditLogPermissionInfoHandler");
            }

            
            AppInstance appInstance = await AppService.GetAppInstanceByIdAsync(appInstanceInfo.AppInstanceId);

            if (appInstance == null)
            {
                throw new Exception($"AppInstance not found for Id {appInstanceInfo.AppInstanceId}");
            }

            // Here the second argument is the app instance's BusinessProfileId, not the instance's
            // own Id.
            string appInstanceTitle = await MultilingualHelper.GetDafaultValue(appInstance.Title, appInstance.BusinessProfileId);  
            
            var context = new AppInstanceAuditLogContext 
                { 
                    Title = "Permission for app instance '" + appInstanceTitle + "' has been updated",
                    AppInstanceId = appInstance.Id, 
                    RoleId = role.Id 
                };
            return context;
        }
    }
}

/*
 * Builds the web app's app-layout redirect URL for an app instance and a layout, and can add a
 * Teams single sign-on flag.
 */
using Calrara.Fx.Models.VersionedLayouts;
using Calrara.Fx.Services.Tenant;
using static Calrara.Workplace.Fx.Constants;
using System;

namespace Calrara.Fx.Tenant
{
    public static class ICalraraServiceLocatorExtensions
    {
        public static string GetAppLayoutRedirectUrl(this ICalraraServiceLocator serviceLocator, Guid appInstanceId, VersionedLayoutId layoutId, bool inTeamsSSO = false)
        {
            var appLayoutRedirectBaseUrl = serviceLocator.GetExternalUrl(WorkplaceServices.WebApp.Id).TrimEnd('/');
            // The trailing slash is trimmed so the path does not get a double slash; ToLower then
            // lowercases the whole URL, including the base host, the path, the GUID and the layout
            // id text.
            var result = $"{appLayoutRedirectBaseUrl}/api/applayout/redirect?appInstanceId={appInstanceId}&layoutId={layoutId}".ToLower();
            if (inTeamsSSO)
            {
                // The flag is added after lowercasing, and it is already lowercase.
                result += "&inTeamsSSO=true";
            }
            return result;
        }
    }
}

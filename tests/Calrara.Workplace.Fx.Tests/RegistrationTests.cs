/*
 * Checks how the workplace framework registers its services and how the app-layout redirect link
 * is built. The first test runs the registration extension twice on one host configuration. It
 * then expects each service interface and each configured HTTP client to resolve exactly once, so
 * repeating the registration must add nothing. The theory starts from a mixed-case web-app address
 * and expects a lower-cased link, with the Teams SSO flag appended only when it is requested.
 */
using Calrara.Fx.Http.Preconfigured.HttpClients;
using Calrara.Fx.Models.VersionedLayouts;
using Calrara.Fx.Services.Tenant;
using Calrara.Fx.Tenant;
using Calrara.Stubs;
using Calrara.Workplace.Core.Extensions;
using Calrara.Workplace.Fx.Http.Preconfigured.Calrara;
using Calrara.Workplace.Fx.Services.Analytics;
using Calrara.Workplace.Fx.Services.Announcements;
using Calrara.Workplace.Fx.Services.Forms;
using Calrara.Workplace.Fx.Services.SignOffRequests;
using Calrara.Workplace.Fx.Services.YammerGroup;
using Microsoft.Extensions.DependencyInjection;
using static Calrara.Workplace.Fx.Constants;

namespace Calrara.Workplace.Fx.Tests;

public class RegistrationTests
{
    [Fact]
    public void AddingTheWorkplaceFxTwiceRegistersEachComponentOnceAndEveryServiceResolves()
    {
        var settings = new CalraraHostSettings();
        // The web-app external URL is stored under its service id before the provider is built.
        settings.ExternalUrls[WorkplaceServices.WebApp.Id] = TestHost.WorkplaceUrl;
        using var provider = new CalraraHostConfiguration(settings).AddCalraraWorkplaceFx().AddCalraraWorkplaceFx().Build();
        // A scope is created so that scoped registrations can be resolved as well as singletons.
        using var scope = provider.CreateScope();

        Assert.Single(scope.ServiceProvider.GetServices<IAnnouncementsService>());
        Assert.Single(scope.ServiceProvider.GetServices<ISignOffRequestsService>());
        Assert.Single(scope.ServiceProvider.GetServices<IFormService>());
        Assert.Single(scope.ServiceProvider.GetServices<IAnalyticsService>());
        Assert.Single(scope.ServiceProvider.GetServices<IYammerGroupService>());
        Assert.Single(scope.ServiceProvider.GetServices<IConfiguredHttpClient<WorkplaceServiceApi>>());
        Assert.Single(scope.ServiceProvider.GetServices<IConfiguredHttpClient<YammerGroupServiceApi>>());
    }

    [Theory]
    [InlineData(false, "")]
    [InlineData(true, "&inTeamsSSO=true")]
    public void TheAppLayoutLinkIsTheLowerCasedWebAppUrlWithTheFlagAsWritten(bool inTeamsSSO, string flag)
    {
        using var host = new TestHost();
        // The address has capitals and a trailing slash. The expected link has no capitals and no
        // doubled slash before the api segment.
        host.Settings.ExternalUrls[WorkplaceServices.WebApp.Id] = "HTTP://LocalHost:5001/";
        var appInstanceId = Guid.NewGuid();
        var layoutId = Guid.NewGuid();

        var url = host.Get<ICalraraServiceLocator>().GetAppLayoutRedirectUrl(appInstanceId, new VersionedLayoutId(layoutId), inTeamsSSO);

        // The GUIDs appear in their default lower-case form. The flag goes right after layoutid,
        // exactly as it is written.
        Assert.Equal($"http://localhost:5001/api/applayout/redirect?appinstanceid={appInstanceId}&layoutid={layoutId}{flag}", url);
    }
}

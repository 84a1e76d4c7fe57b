// The host's part, with the stand-ins of stubs/ at localhost, then one short call chain a job.
using Calrara.Fx.Http.Preconfigured.HttpClients;
using Calrara.Fx.Models.Identities;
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

var settings = new CalraraHostSettings { CurrentIdentity = new UserIdentity { Id = Guid.NewGuid() } };
settings.ExternalUrls[WorkplaceServices.WebApp.Id] = "http://localhost:5001/";

using var provider = new CalraraHostConfiguration(settings).AddCalraraWorkplaceFx().Build();
using var scope = provider.CreateScope();
var services = scope.ServiceProvider;

Console.WriteLine("Registration:");
foreach (var type in new[]
{
    typeof(IAnnouncementsService), typeof(ISignOffRequestsService), typeof(IFormService), typeof(IAnalyticsService), typeof(IYammerGroupService),
    typeof(IConfiguredHttpClient<WorkplaceServiceApi>), typeof(IConfiguredHttpClient<YammerGroupServiceApi>)
})
{
    Console.WriteLine($"  {type.Name}{string.Concat(type.GenericTypeArguments.Select(argument => $"<{argument.Name}>"))}: {services.GetRequiredService(type).GetType().Name}");
}

var locator = services.GetRequiredService<ICalraraServiceLocator>();
var layoutId = new VersionedLayoutId(Guid.NewGuid());
var appInstanceId = Guid.NewGuid();
Console.WriteLine($"App layout link: {locator.GetAppLayoutRedirectUrl(appInstanceId, layoutId)}");
Console.WriteLine($"App layout link in Teams: {locator.GetAppLayoutRedirectUrl(appInstanceId, layoutId, inTeamsSSO: true)}");

/*
 * Sets up localhost service addresses, builds the provider with the workplace framework, opens one
 * scope, and serves the workplace web service, Graph and Yammer objects at their URLs through the
 * settings' handler. Disposing releases the scope, then the provider.
 */
using Calrara.Fx.Models.Identities;
using Calrara.Stubs;
using Calrara.Workplace.Core.Extensions;
using Microsoft.Extensions.DependencyInjection;
using static Calrara.Workplace.Fx.Constants;

namespace Calrara.Workplace.Fx.Tests;

/// <summary>
/// A Calrara host whose services all live at localhost, with the stand-ins attached, and one scope to take services from.
/// </summary>
internal sealed class TestHost : IDisposable
{
    public const string WorkplaceUrl = "http://localhost:5001/";

    public TestHost()
    {
        // These addresses go into Settings before Settings is handed to the host configuration
        // below.
        Settings.ExternalUrls[WorkplaceServices.WebApp.Id] = WorkplaceUrl;
        Settings.ServiceDns[AdminServiceId] = "localhost:5003";
        Provider = new CalraraHostConfiguration(Settings).AddCalraraWorkplaceFx().Build();
        Scope = Provider.CreateScope();
        // Get reads from Scope, so Scope has to be created before this line.
        Workplace = new WorkplaceWebService(Get<IdentityDirectory>());
        Settings.Handler.Serve(WorkplaceUrl, Workplace);
        Graph = new GraphStandIn(Settings);
        Settings.Handler.Serve(Settings.GraphUrl, Graph);
        // Yammer is built over Graph, so Graph has to exist first.
        Yammer = new YammerStandIn(Graph);
        Settings.Handler.Serve("https://www.yammer.com/", Yammer);
    }

    public static UserIdentity NewUser() => new() { Id = Guid.NewGuid() };

    /// <summary>The admin service, whose address the pending-request links of teamwork apps point at.</summary>
    public static readonly Guid AdminServiceId = new("bb000000-0000-bbbb-0000-0000000000bb");

    /// <summary>
    /// The initializer runs before the constructor body, so Settings is ready to fill there; each
    /// host gets a new current user.
    /// </summary>
    public CalraraHostSettings Settings { get; } = new() { CurrentIdentity = NewUser(), SharePointAuthorityUrl = "http://LocalHost:5004/", GraphUrl = "http://localhost:5002/" };

    public ServiceProvider Provider { get; }

    public WorkplaceWebService Workplace { get; }

    public GraphStandIn Graph { get; }

    public YammerStandIn Yammer { get; }

    public IServiceScope Scope { get; }

    public T Get<T>() => Scope.ServiceProvider.GetRequiredService<T>();

    public void Dispose()
    {
        // The scope goes first because it came from Provider.
        Scope.Dispose();
        Provider.Dispose();
    }
}

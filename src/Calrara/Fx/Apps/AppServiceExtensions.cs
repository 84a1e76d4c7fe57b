/*
 * Adds a WorkWithTeamwork extension that wraps an IAppService in a new TeamworkAppService, making
 * a fresh wrapper on every call.
 */
using Calrara.Workplace.Fx.Extensions.TeamworkApp;
using Calrara.Fx.Models.Apps;

namespace Calrara.Fx.Apps
{
    public static class AppServiceExtensions
    {
        public static TeamworkAppService WorkWithTeamwork(this IAppService appService)
        {
            return new TeamworkAppService(appService);
        }
    }
}

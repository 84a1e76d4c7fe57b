/*
 * Declares the analytics reporting service. One call returns a single page's statistics keyed by
 * string, and the other returns statistics for many pages keyed by int.
 */
using Calrara.Workplace.Models.Analytics;

namespace Calrara.Workplace.Fx.Services.Analytics;

public interface IAnalyticsService
{
    Task<Dictionary<string, AnalyticsPageStatistic>> GetPageReportData(Guid profileId, int pageId, DateOnly fromDate, DateOnly toDate, Dictionary<string, string> segments, string eventAction);

    Task<Dictionary<int, AnalyticsPageRangeStatistic>> GetPagesReportData(
        Guid profileId, DateOnly fromDate, DateOnly toDate, string eventAction, Dictionary<string, string> segments, AnalyticsFilter filter);
}

namespace Calrara.Workplace.Models.Analytics;

public class AnalyticsPageStatisticsRequest
{
    public Guid ProfileId { get; set; }
    public int PageId { get; set; }
    public DateOnly FromDate { get; set; }
    public DateOnly ToDate { get; set; }
    public Dictionary<string, string> Segments { get; set; }
    public string EventAction { get; set; }
}

public class AnalyticsPagesStatisticsRequest
{
    public Guid ProfileId { get; set; }
    public DateOnly FromDate { get; set; }
    public DateOnly ToDate { get; set; }
    public string EventAction { get; set; }
    public Dictionary<string, string> Segments { get; set; }
    public AnalyticsFilter Filter { get; set; }
}

/// <summary>
/// Narrows a pages query to the given pages; null takes every page.
/// </summary>
public class AnalyticsFilter
{
    public List<int> PageIds { get; set; }
}

/// <summary>
/// The page views of one day of a page, keyed by the day (yyyy-MM-dd).
/// </summary>
public class AnalyticsPageStatistic
{
    public int Views { get; set; }
}

/// <summary>
/// The page views of one page over the whole date span, keyed by the page id.
/// </summary>
public class AnalyticsPageRangeStatistic
{
    public int Views { get; set; }
}

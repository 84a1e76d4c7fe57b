/*
 * Fetches page analytics by posting request objects as JSON to the workplace service and
 * unwrapping the typed response envelope. The outer service builds one nested HTTP client from the
 * injected configured client in its constructor and keeps it for its lifetime. Each public method
 * forwards its arguments to that nested client, awaits the call and returns only the envelope's
 * Data. The nested class fills a request object from the arguments, posts it to a fixed relative
 * path and reads the response body as JSON into the envelope type.
 */
using static Calrara.Workplace.Fx.Services.HttpContract;
using Calrara.Fx.Http.Preconfigured.HttpClients;
using Calrara.Fx.Models.Shared;
using Calrara.Workplace.Fx.Http.Preconfigured.Calrara;
using Calrara.Workplace.Models.Analytics;
using System.Net.Http;

namespace Calrara.Workplace.Fx.Services.Analytics
{
    internal class AnalyticsServiceOverHttp : IAnalyticsService
    {
        /// <summary>
        /// Created once in the constructor and shared by both report methods.
        /// </summary>
        private readonly AnalyticsServiceHttpClient httpClient;

        public AnalyticsServiceOverHttp(
            IConfiguredHttpClient<WorkplaceServiceApi> httpClientServiceFactory)
        {
            httpClient = new AnalyticsServiceHttpClient(httpClientServiceFactory);
        }

        /// <summary>
        /// The parameter order differs from GetPagesReportData: here segments come before
        /// eventAction, and the call below keeps that order.
        /// </summary>
        public async Task<Dictionary<string, AnalyticsPageStatistic>> GetPageReportData(Guid profileId, int pageId, DateOnly fromDate, DateOnly toDate, Dictionary<string, string> segments, string eventAction)
        {
            var result = await httpClient.GetPageStatsAsync(profileId, pageId, fromDate, toDate, segments, eventAction);

            // Only Data is returned; anything else in the envelope is dropped here.
            return result.Data;
        }

        public async Task<Dictionary<int, AnalyticsPageRangeStatistic>> GetPagesReportData(Guid profileId, DateOnly fromDate, DateOnly toDate, string eventAction, Dictionary<string, string> segments, AnalyticsFilter filter)
        {
            // The filter is passed as the last argument, which matches the nested method's
            // signature.
            var result = await httpClient.GetPagesStatsAsync(profileId, fromDate, toDate, eventAction, segments, filter);

            return result.Data;
        }

        private class AnalyticsServiceHttpClient : AnalyticsStatistics.IInterface
        {
            private readonly IConfiguredHttpClient<WorkplaceServiceApi> workplaceHttpClient;

            public AnalyticsServiceHttpClient(
                IConfiguredHttpClient<WorkplaceServiceApi> httpClientServiceFactory)
            {
                this.workplaceHttpClient = httpClientServiceFactory;
            }

            public async Task<ApiResponse<Dictionary<string, AnalyticsPageStatistic>>> GetPageStatsAsync(
                Guid profileId, int pageId, DateOnly fromDate, DateOnly toDate,
                Dictionary<string, string> segments,
                string eventAction)
            {
                // Every argument is copied into the request body; the path carries no query
                // values.
                var actionHttpContent = new AnalyticsPageStatisticsRequest
                {
                    ProfileId = profileId,
                    PageId = pageId,
                    FromDate = fromDate,
                    ToDate = toDate,
                    Segments = segments,
                    EventAction = eventAction
                };

                // The inner await sends the POST, and the outer await reads the response content
                // into the envelope. The two trailing arguments are left null.
                return await
                    (await workplaceHttpClient.PostAsJsonAsync("api/analytics/stats/page", actionHttpContent, null, null))
                    .Content
                    .ReadAsJsonAsync<ApiResponse<Dictionary<string, AnalyticsPageStatistic>>>();
            }

            public async Task<ApiResponse<Dictionary<int, AnalyticsPageRangeStatistic>>> GetPagesStatsAsync(Guid profileId, DateOnly fromDate, DateOnly toDate, string eventAction, Dictionary<string, string> segments, AnalyticsFilter analyticsFilter)
            {
                // Unlike the single-page request, this one has no page id and adds a filter.
                var actionHttpContent = new AnalyticsPagesStatisticsRequest
                {
                    ProfileId = profileId,
                    FromDate = fromDate,
                    ToDate = toDate,
                    EventAction = eventAction,
                    Segments = segments,
                    Filter = analyticsFilter,
                };
                // Uses the same send-then-read pattern as the single-page call, but the resulting
                // dictionary is keyed by int instead of string.
                return await
                    (await workplaceHttpClient.PostAsJsonAsync("api/analytics/stats/pages", actionHttpContent, null, null))
                    .Content
                    .ReadAsJsonAsync<ApiResponse<Dictionary<int, AnalyticsPageRangeStatistic>>>();
            }
        }
    }
}

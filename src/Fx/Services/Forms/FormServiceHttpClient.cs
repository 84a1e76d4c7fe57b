/*
 * Exposes the workplace service's form endpoints as async calls that return the ApiResponse
 * envelope read from the JSON response body. Each method builds a route, either a fixed path or a
 * template with ids substituted in, and sends a GET or a JSON POST through the configured client.
 * It then deserializes the body into the matching ApiResponse type. The Success flag is not
 * checked here; FormServiceOverHttp unwraps it. The two submission calls go through
 * RunAsCurrentUser before sending.
 */
using Newtonsoft.Json;
using Calrara.Fx.Http.Preconfigured.HttpClients;
using Calrara.Fx.Models.Shared;
using Calrara.Workplace.Fx.Http.Preconfigured.Calrara;
using Calrara.Workplace.Models.Forms;
using Calrara.Workplace.Models.Forms.Query;
using Calrara.Workplace.Models.Forms.Statistics;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Calrara.Workplace.Fx.Services.Forms
{
    public class FormServiceHttpClient : HttpContract.Forms.Interface
    {

        private IConfiguredHttpClient<WorkplaceServiceApi> WorkplaceHttpClient { get; }

        public FormServiceHttpClient(IConfiguredHttpClient<WorkplaceServiceApi> httpClientServiceFactory)
        {
            WorkplaceHttpClient = httpClientServiceFactory;
        }

        /// <inheritdoc/>
        public async ValueTask<ApiResponse<FormQueryResult>> QueryFormRollupAsync(FormQuery query)
        {
            var response = await WorkplaceHttpClient.PostAsJsonAsync("api/forms/query/rollup", query);

            return await response.Content.ReadAsJsonAsync<ApiResponse<FormQueryResult>>();
        }

        /// <inheritdoc/>
        public async ValueTask<ApiResponse<ChoiceQuestionStatistic>> GetChoiceQuestionStatisticAsync(int formId, Guid questionId)
        {
            // The placeholders are replaced textually. For example, formId 42 with a Guid gives
            // "api/forms/42/submissions/choicestatistic/" followed by the Guid in its default
            // hyphenated form.
            var route = "api/forms/{formId}/submissions/choicestatistic/{questionId}".Replace("{formId}", formId.ToString()).Replace("{questionId}", questionId.ToString());

            var response = await WorkplaceHttpClient.GetAsync(route);

            return await response.Content.ReadAsJsonAsync<ApiResponse<ChoiceQuestionStatistic>>();
        }
        /// <inheritdoc/>
        public async ValueTask<ApiResponse<List<Submission>>> GetSubmissionAsync(int formId)
        {
            var route = "api/forms/{formId}/submissions/me".Replace("{formId}", formId.ToString());

            // The "me" route is requested through the RunAsCurrentUser variant of the client
            // rather than the plain client used by the statistic and rollup calls.
            var response = await WorkplaceHttpClient.RunAsCurrentUser().GetAsync(route);

            return await response.Content.ReadAsJsonAsync<ApiResponse<List<Submission>>>();
        }

        /// <inheritdoc/>
        public async ValueTask<ApiResponse<Submission>> SubmitFormAsync(SubmittedForm form, bool saveForLater)
        {
            // The flag travels as a query parameter, not in the JSON body, and bool.ToString()
            // sends it as "True" or "False".
            var response = await WorkplaceHttpClient.RunAsCurrentUser().AddQueryParameters("saveForLater", saveForLater.ToString()).PostAsJsonAsync("api/forms/submit", form);

            return await response.Content.ReadAsJsonAsync<ApiResponse<Submission>>();
        }
    }
}

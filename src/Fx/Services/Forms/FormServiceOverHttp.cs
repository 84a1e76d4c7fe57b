using Calrara.Fx.Http.Preconfigured.HttpClients;
using Calrara.Workplace.Fx.Http.Preconfigured.Calrara;
using Calrara.Workplace.Models.Forms;
using Calrara.Workplace.Models.Forms.Query;
using Calrara.Workplace.Models.Forms.Statistics;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Calrara.Fx.Models.Shared;

namespace Calrara.Workplace.Fx.Services.Forms
{
    /// <summary>
    /// Implements the form service over FormServiceHttpClient. Each call unwraps the ApiResponse
    /// and throws HttpRequestException when Success is false.
    /// </summary>
    public class FormServiceOverHttp : IFormService
    {
        private FormServiceHttpClient FormServiceHttpClient { get; set; }
        public FormServiceOverHttp(IConfiguredHttpClient<WorkplaceServiceApi> httpClient)
        {
            // The wrapped client is created from the same injected configured client, so the
            // routes resolve against its base address.
            this.FormServiceHttpClient = new FormServiceHttpClient(httpClient);
        }


        /// <inheritdoc/>
        public async ValueTask<FormQueryResult> QueryFormRollupAsync(FormQuery query)
        {
            return await UnpackHttpResponse(FormServiceHttpClient.QueryFormRollupAsync(query), nameof(QueryFormRollupAsync));
        }

        /// <inheritdoc/>
        public async ValueTask<ChoiceQuestionStatistic> GetChoiceQuestionStatisticAsync(int formId, Guid questionId)
        {
            return await UnpackHttpResponse(FormServiceHttpClient.GetChoiceQuestionStatisticAsync(formId, questionId), nameof(GetChoiceQuestionStatisticAsync));
        }
        /// <inheritdoc/>
        public async ValueTask<List<Submission>> GetSubmissionAsync(int formId)
        {
            return await UnpackHttpResponse(FormServiceHttpClient.GetSubmissionAsync(formId), nameof(GetSubmissionAsync));
        }

        /// <inheritdoc/>
        public async ValueTask<Submission> SubmitFormAsync(SubmittedForm form, bool saveForLater)
        {
            return await UnpackHttpResponse(FormServiceHttpClient.SubmitFormAsync(form, saveForLater), nameof(SubmitFormAsync));
        }

        #region Private methods

        /// <summary>
        /// Unpacks the API response and either returns the Data in the ApiResponse or throws an exception about the error that occured during the API call
        /// </summary>
        /// <typeparam name="T">Type of the expected data in the ApiResponse</typeparam>
        /// <param name="responseTask">ApiResponse returned from API call</param>
        /// <param name="callingMethodName">The name of the method to be added to the exception thrown if unsuccessful API call</param>
        private async ValueTask<T> UnpackHttpResponse<T>(ValueTask<ApiResponse<T>> responseTask, string callingMethodName)
        {
            // Transport and deserialization exceptions from the awaited call pass through
            // unchanged. Only unsuccessful ApiResponses are converted.
            var response = await responseTask;

            if (!response.Success)
            {
                // The message is prefixed with class and method, for example
                // "FormServiceOverHttp_SubmitFormAsync", followed by the response code and error
                // message.
                throw new HttpRequestException($"{nameof(FormServiceOverHttp)}_{callingMethodName} received error in http response. ResponseCode: {response.ResponseCode}, msg: {response.ErrorMessage}");
            }
            // Data is returned as received, with no null check on success.
            return response.Data;
        }
        #endregion Private methods
    }
}

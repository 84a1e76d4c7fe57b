/*
 * Declares form operations: submitting a form with a saveForLater flag, querying a rollup, listing
 * a form's submissions, and getting choice-question statistics by form and question id.
 */
using Calrara.Workplace.Models.Forms;
using Calrara.Workplace.Models.Forms.Query;
using Calrara.Workplace.Models.Forms.Statistics;

namespace Calrara.Workplace.Fx.Services.Forms;

public interface IFormService
{
    ValueTask<Submission> SubmitFormAsync(SubmittedForm form, bool saveForLater);
    ValueTask<FormQueryResult> QueryFormRollupAsync(FormQuery formQuery);
    ValueTask<List<Submission>> GetSubmissionAsync(int formId);
    ValueTask<ChoiceQuestionStatistic> GetChoiceQuestionStatisticAsync(int formId, Guid questionId);
}

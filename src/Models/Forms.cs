using Calrara.Fx.Models.Identities;

namespace Calrara.Workplace.Models.Forms
{
    /// <summary>
    /// The answers of one form, keyed by question id.
    /// </summary>
    public class SubmittedForm
    {
        public int FormId { get; set; }
        public Dictionary<Guid, string> Answers { get; set; }
    }

    /// <summary>
    /// A submitted form as the service keeps it; a draft was saved for later.
    /// </summary>
    public class Submission
    {
        public int Id { get; set; }
        public int FormId { get; set; }
        public UserIdentity User { get; set; }
        public bool IsDraft { get; set; }
        public Dictionary<Guid, string> Answers { get; set; }
    }
}

namespace Calrara.Workplace.Models.Forms.Query
{
    public class FormQuery
    {
        public int FormId { get; set; }
    }

    public class FormQueryResult
    {
        public List<Submission> Submissions { get; set; }
    }
}

namespace Calrara.Workplace.Models.Forms.Statistics
{
    /// <summary>
    /// How many submitted answers chose each choice.
    /// </summary>
    public class ChoiceQuestionStatistic
    {
        public Dictionary<string, int> Counts { get; set; }
    }
}

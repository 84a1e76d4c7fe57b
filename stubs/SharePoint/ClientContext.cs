// Stand-in for the SharePoint client object model (Microsoft.SharePoint.Client), which no package served here holds.
// A plain stand-in: it keeps the site's values in memory and sends nothing to SharePoint.
using System.Linq.Expressions;

namespace Microsoft.SharePoint.Client
{
    public class ClientContext
    {
        public Site Site { get; } = new();

        public void Load<T>(T clientObject, params Expression<Func<T, object>>[] retrievals) { }

        public Task ExecuteQueryAsync() => Task.CompletedTask;
    }

    public class Site
    {
        public Guid SensitivityLabel { get; set; }
        public string SensitivityLabelId { get; set; }
    }
}

/*
 * Data shapes for teamwork apps, carried through JSON with Newtonsoft. Template properties hold
 * the defaults a template gives a new space, such as privacy, language, time zone and permissions.
 * Instance properties repeat those and add the SharePoint path, alias, owner, members and routing
 * of one created or attached space. The Yammer and Graph types give the JSON names their APIs use,
 * so that bodies and responses map onto them when serialized or read.
 */
using Calrara.Fx.Models.Apps;
using Calrara.Fx.Models.Identities;
using Newtonsoft.Json;

namespace Calrara.Workplace.Models.TeamWork
{
    /// <summary>
    /// The exception type for failures while making or joining a Yammer group; the second
    /// constructor keeps the failure beneath it as InnerException.
    /// </summary>
    public class YammerGroupException : Exception
    {
        public YammerGroupException(string message) : base(message)
        {
        }

        public YammerGroupException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}

namespace Calrara.Workplace.Models.TeamWork.TeamWorkApp
{
    public class Permissions
    {
        public string DefaultAdministrator { get; set; }
        public string SecondAdministrator { get; set; }
        public string Visitors { get; set; }
    }

    public class TeamWorkAppTemplateProperties : AppTemplateProperties
    {
        public string Privacy { get; set; }
        public Guid? SiteDesignId { get; set; }
        /// <summary>
        /// Nullable, so a template may give no language; the example gives 1033.
        /// </summary>
        public uint? Lcid { get; set; }
        public int? TimezoneId { get; set; }
        public Permissions Permissions { get; set; }
    }

    public class TeamWorkAppInstanceProperties : AppInstanceProperties
    {
        public bool IsSiteAttached { get; set; }
        public string Privacy { get; set; }
        public Permissions Permissions { get; set; }
        public string SPPath { get; set; }
        public string SPAlias { get; set; }
        public string Owner { get; set; }
        public List<Identity> Members { get; set; }
        public Guid? SiteDesignId { get; set; }
        public string CalraraPath { get; set; }
        public string CalraraRoutePrefix { get; set; }
        public uint? Lcid { get; set; }
        public int? TimezoneId { get; set; }
        public string Location { get; set; }
    }
}

namespace Calrara.Workplace.Models.TeamWork.YammerGroup
{
    public class YammerGroupResult
    {
        public string YammerGroupId { get; set; }
        public string Url { get; set; }
        public Guid O365GroupId { get; set; }
        public string SPSiteUrl { get; set; }
    }

    public class YammerGroupMembership
    {
        /// <summary>
        /// Newtonsoft writes and reads these two properties as group_id and email, not as the C#
        /// names.
        /// </summary>
        [JsonProperty("group_id")]
        public long GroupId { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }
    }
}

namespace Calrara.Workplace.Models.TeamWork.MSGraph
{
    public class Site
    {
        [JsonProperty("webUrl")]
        public string WebUrl { get; set; }
    }

    public class User
    {
        [JsonProperty("@odata.id")]
        public string UserRef { get; set; }
    }

    public class SensitivityLabelPayload
    {
        /// <summary>
        /// Serialized as {"labelId": ...}; the id is a string, so a Guid has to be formatted by the
        /// caller.
        /// </summary>
        [JsonProperty("labelId")]
        public string LabelId { get; set; }
    }
}

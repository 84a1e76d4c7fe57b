using Calrara.Fx.Models.Identities;
using Calrara.Fx.Models.Language;
using Newtonsoft.Json.Linq;

namespace Calrara.Workplace.Models.SignOffRequests;

public enum SignOffType
{
    Workflow,
    Prompt
}

public class SignOffRequest
{
    public Guid Id { get; set; }
    public MultilingualString Title { get; set; }
    public bool Closed { get; set; }
}

public class SignOffRequestCreateModel
{
    public MultilingualString Title { get; set; }
    public MultilingualString Description { get; set; }
    public Guid TypeId { get; set; }
    public SignOffType SignOffType { get; set; }
    public List<Identity> RequestTo { get; set; }
    public List<SignOffResource> Resources { get; set; }
    public List<string> RequestToEmails { get; set; }
    public List<Identity> RequestedBy { get; set; }
    public DateTimeOffset? ScheduledAt { get; set; }
    public string ScheduledTimeZone { get; set; }
    public Dictionary<string, JToken> EnterpriseProperties { get; set; }
}

public class SignOffRequestUpdatableProperties
{
    public MultilingualString Title { get; set; }
}

/// <summary>
/// Narrows a query to the requests of one type; null takes every request.
/// </summary>
public class SignOffRequestQuery
{
    public Guid? TypeId { get; set; }
}

public class SignOffResource
{
    public Guid Id { get; set; }
}

public class SignOffResourceDetail
{
    public Guid ResourceId { get; set; }
}

/// <summary>
/// One resource of one request, as a user confirms it.
/// </summary>
public class ConfirmSignOffRequestResource
{
    public Guid RequestId { get; set; }
    public Guid ResourceId { get; set; }
}

/// <summary>
/// The resources that a user has still to confirm.
/// </summary>
public class UserSignOffRequests
{
    public List<ConfirmSignOffRequestResource> Resources { get; set; }
}

public class SignOffRequestResponse
{
    public Guid RequestId { get; set; }
    public Guid ResourceId { get; set; }
    public UserIdentity User { get; set; }
}

/// <summary>
/// The request with the responses of the user who asks.
/// </summary>
public class SignOffRequestDetails
{
    public SignOffRequest Request { get; set; }
    public List<SignOffRequestResponse> Responses { get; set; }
}

public class ResourceResolver
{
}

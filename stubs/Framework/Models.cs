// Stand-in for the Calrara framework's shared models (Calrara.Fx.Models.*, Calrara.Fx.Constants): only the members
// that the library and the stand-ins call.
using Calrara.Fx.Models.EnterpriseProperties;
using Calrara.Fx.Models.Identities;
using Calrara.Fx.Models.Language;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Calrara.Fx.Models.Shared
{
    public class ApiResponse
    {
        public bool Success { get; set; }
        public int ResponseCode { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class ApiResponse<T> : ApiResponse
    {
        public T Data { get; set; }
    }
}

namespace Calrara.Fx.Models.Queries
{
    public class ItemQueryResult<T>
    {
        public List<T> Items { get; set; } = new();
    }
}

namespace Calrara.Fx.Models.Identities
{
    public enum IdentityType { User, Group }

    /// <summary>Identities are equal when they are of the same kind and have the same id.</summary>
    public abstract class Identity
    {
        public Guid Id { get; set; }

        public abstract IdentityType Type { get; }

        public override bool Equals(object obj) => obj is Identity other && other.Type == Type && other.Id == Id;

        public override int GetHashCode() => HashCode.Combine(Type, Id);

        public static bool operator ==(Identity left, Identity right) => left is null ? right is null : left.Equals(right);

        public static bool operator !=(Identity left, Identity right) => !(left == right);
    }

    public class UserIdentity : Identity
    {
        public override IdentityType Type => IdentityType.User;
    }

    /// <summary>Its string form is its id both ways, so that it can be a JSON dictionary key.</summary>
    public class GroupIdentity : Identity
    {
        public override IdentityType Type => IdentityType.Group;

        public override string ToString() => Id.ToString();

        public static explicit operator GroupIdentity(string id) => new() { Id = Guid.Parse(id) };
    }

    public class ResolvedValue<T>
    {
        public T Value { get; set; }
    }

    public class EmailAddress
    {
        public string Email { get; set; }
    }

    /// <summary>A user as the directory knows it; AzureAdObjectId backs GetAzureAdObjectId.</summary>
    public class ResolvedUserIdentity : UserIdentity
    {
        public ResolvedValue<EmailAddress> Email { get; set; }
        public Guid AzureAdObjectId { get; set; }
    }
}

namespace Calrara.Fx.Models.Language
{
    public class MultilingualString : Dictionary<string, string> { }

    public static class LanguageTag
    {
        public const string English = "en-US";
        public const string SpanishSpain = "es-ES";
        public const string Norwegian = "nb-NO";
        public const string Danish = "da-DK";
        public const string Swedish = "sv-SE";
        public const string Icelandic = "is-IS";
        public const string French = "fr-FR";
        public const string Finnish = "fi-FI";
    }
}

namespace Calrara.Fx.Models.EnterpriseProperties
{
    public class EnterprisePropertyDictionary : Dictionary<string, JToken> { }

    public class EnterprisePropertyDefinition
    {
        public Guid Id { get; set; }
        public MultilingualString Title { get; set; }
        public string InternalName { get; set; }
        public Guid EnterprisePropertyDataTypeId { get; set; }
        public bool BuiltIn { get; set; }
        public Guid EnterprisePropertyCategoryId { get; set; }
    }
}

namespace Calrara.Fx.Models.EnterprisePropertyCategories
{
    public class EnterprisePropertyCategory
    {
        public Guid Id { get; set; }
        public bool BuiltIn { get; set; }
        public MultilingualString Title { get; set; }
        public int Order { get; set; }
        public Guid CalraraServiceId { get; set; }
    }
}

namespace Calrara.Fx.Constants
{
    public static class EnterprisePropertyDataTypes
    {
        public static class Text
        {
            public static readonly Guid Id = new("6a1b3c0e-5d1f-4e0a-9c57-2f4b8e1d7a30");
        }
    }
}

namespace Calrara.Fx.Models.Apps
{
    public enum ShowInPublicListingsMode { Hidden, Visible }

    public class AppTemplateProperties { }

    public class AppInstanceProperties { }

    public class AppTemplate
    {
        public Guid Id { get; set; }
        public Guid AppDefinitionId { get; set; }
        public Guid? ResourceTypeId { get; set; }
        public AppTemplateProperties Properties { get; set; }
        public Guid BusinessProfileId { get; set; }
    }

    public class AppInstanceIdentities
    {
        public List<string> Admin { get; set; }
    }

    public class AppInstanceInputInfo
    {
        public MultilingualString Title { get; set; }
        public MultilingualString Description { get; set; }
        public EnterprisePropertyDictionary EnterpriseProperties { get; set; }
        public AppInstanceIdentities PermissionIdentities { get; set; }
        public AppInstanceProperties Properties { get; set; }
        public Dictionary<Guid, JObject> FeatureProperties { get; set; }
        public ShowInPublicListingsMode ShowInPublicListings { get; set; }
        public string PendingRequestUrl { get; set; }
    }

    /// <summary>An instance as the host made it: the template's app definition, the input info, and the query strings' profile and site.</summary>
    public class AppInstance
    {
        public Guid Id { get; set; }
        public Guid AppDefinitionId { get; set; }
        public Guid BusinessProfileId { get; set; }
        public string SPUrl { get; set; }
        public AppInstanceInputInfo InputInfo { get; set; }
    }
}

namespace Calrara.Fx.Models.BusinessProfiles
{
    public enum CompareBusinessProfilePathType { Exact, StartWith }

    public class BusinessProfile
    {
        public string Path { get; set; }
        public Guid? AppInstanceId { get; set; }
    }
}

namespace Calrara.Fx.Models.AppSettings
{
    public enum SchemaPrefix { http, https }

    public class CalraraServicesDnsSettings
    {
        public Dictionary<Guid, string> ServiceDns { get; set; } = new();

        public string GetServiceDns(Guid serviceId, SchemaPrefix schemaPrefix) => $"{schemaPrefix}://{ServiceDns[serviceId]}";
    }
}

namespace Calrara.Fx.SharePoint.Models.AppSettings
{
    public class SharePointAppSettings
    {
        public string AuthorityUrl { get; set; }
    }
}

namespace Calrara.Fx.Models.VersionedLayouts
{
    public record VersionedLayoutId(Guid Id)
    {
        public override string ToString() => Id.ToString();
    }
}

namespace Calrara.Fx.Models.Security.Secrets
{
    public class Secret
    {
        public SecretForm Form { get; set; }
    }

    public class SecretForm
    {
        public List<SecretField> Fields { get; set; } = new();
    }

    public class SecretField
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}

namespace Calrara.Fx.Models.Extensions
{
    public static class ObjectExtensions
    {
        public static bool IsNull(this object value) => value is null;

        public static bool IsNotNull(this object value) => value is not null;

        public static T IsNullThrow<T>(this T value, string message) => value is null ? throw new ArgumentNullException(null, message) : value;

        /// <summary>Copies the value into the other type through JSON, so a subtype's members come across.</summary>
        public static TTo CastTo<TFrom, TTo>(this TFrom value) => JsonConvert.DeserializeObject<TTo>(JsonConvert.SerializeObject(value));
    }
}

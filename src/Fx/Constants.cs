/*
 * Holds the fixed identifiers for the Teamwork workplace app. These cover feature, service,
 * manifest, role and app-definition GUIDs, two settings-key builders, a route, and the enterprise
 * property category and definitions for Teamwork links. Most identifiers come in two forms: a
 * string, and a Guid property that parses that string each time it is read, so the two forms
 * cannot drift apart. Each property definition points to the category through
 * TeamWorkPropertyCategory.Id. The category points to the WebApp service through
 * WorkplaceServices.WebApp.Id. Changing either Guid therefore changes every object built from it.
 */
namespace Calrara.Workplace.Fx
{
    using Calrara.Fx.Models.EnterprisePropertyCategories;
    using Calrara.Fx.Models.EnterpriseProperties;
    using Calrara.Fx.Constants;
    using Calrara.Fx.Models.Language;
    using System;

    public static class Constants
    {
        public static class TeamWork
        {
            /// <summary>
            /// Static fields are initialized in textual order, so this value is set before
            /// LayoutConfigurationRoute reads it. The route is computed only once, so assigning a
            /// new prefix later leaves the route unchanged.
            /// </summary>
            public static string AppRoutePrefix = "_t";
            /// <summary>
            /// With the prefix "_t", this evaluates to "/_t/layoutconfiguration".
            /// </summary>
            public static string LayoutConfigurationRoute = $"/{AppRoutePrefix}/layoutconfiguration";

            public static class Features
            {
                /// <summary>
                /// A const value is copied into calling assemblies when they compile, so a caller
                /// keeps the old value until it is rebuilt.
                /// </summary>
                public const string CreateTeamsAsString = "47caa101-2e7d-498b-b1cd-61eab0292785";
                /// <summary>
                /// Parses the const each time it is read and returns a new Guid equal to it. A
                /// badly formed string throws FormatException here, on first read, not when the
                /// type loads.
                /// </summary>
                public static Guid CreateTeamsId { get { return new Guid(CreateTeamsAsString); } }
            }


            public static class EnterpriseProperties
            {
                /// <summary>
                /// Builds a new category object on every access, so changes a caller makes to the
                /// returned instance do not affect later reads. Every language in Title maps to the
                /// same text.
                /// </summary>
                public static EnterprisePropertyCategory TeamWorkPropertyCategory
                {
                    get
                    {
                        // Order 50 sets where this category sorts among others. CalraraServiceId
                        // ties it to the WebApp service Guid defined further down.
                        return new EnterprisePropertyCategory()
                        {
                            Id = new Guid("c7321bf8-2956-43a1-b5d7-8116f500cf04"),
                            BuiltIn = false,
                            Title = new MultilingualString()
                            {
                                { LanguageTag.English, "Teamwork" },
                                { LanguageTag.SpanishSpain, "Teamwork" },
                                { LanguageTag.Norwegian, "Teamwork" },
                                { LanguageTag.Danish, "Teamwork" },
                                { LanguageTag.Swedish, "Teamwork" },
                                { LanguageTag.Icelandic, "Teamwork" },
                                { LanguageTag.French, "Teamwork" },
                                { LanguageTag.Finnish, "Teamwork" }
                            },
                            Order = 50,
                            CalraraServiceId = WorkplaceServices.WebApp.Id
                        };
                    }
                }

                /// <summary>
                /// A built-in, text-typed property with internal name otc_msteams_url. Its English
                /// title is a $Localize token string, not plain display text. Reading
                /// EnterprisePropertyCategoryId builds a whole TeamWorkPropertyCategory just to
                /// take its Id.
                /// </summary>
                public static EnterprisePropertyDefinition MSTeamsUrl
                {
                    get
                    {
                        return new EnterprisePropertyDefinition()
                        {
                            Id = new Guid("31f4b4fc-9094-4d11-bcf4-bf312036fea8"),
                            Title = new MultilingualString()
                            {
                                { LanguageTag.English, "$Localize:CalraraTeamCollaboration.TeamCollaborationApp.EnterpriseProperties.Team;" }
                            },
                            InternalName = "otc_msteams_url",
                            EnterprisePropertyDataTypeId = EnterprisePropertyDataTypes.Text.Id,
                            BuiltIn = true,
                            EnterprisePropertyCategoryId = TeamWorkPropertyCategory.Id
                        };
                    }
                }

                /// <summary>
                /// Has the same shape as MSTeamsUrl and differs only in Id, title token and
                /// internal name otc_yammer_url. Each read returns a new definition.
                /// </summary>
                public static EnterprisePropertyDefinition YammerUrl
                {
                    get
                    {
                        return new EnterprisePropertyDefinition()
                        {
                            Id = new Guid("deb9943d-a545-4f2e-8e77-cd10c70b9198"),
                            Title = new MultilingualString()
                            {
                                { LanguageTag.English, "$Localize:CalraraTeamCollaboration.TeamCollaborationApp.EnterpriseProperties.Yammer;" }
                            },
                            InternalName = "otc_yammer_url",
                            EnterprisePropertyDataTypeId = EnterprisePropertyDataTypes.Text.Id,
                            BuiltIn = true,
                            EnterprisePropertyCategoryId = TeamWorkPropertyCategory.Id
                        };
                    }
                }

                /// <summary>
                /// The third definition in the Teamwork category, with internal name
                /// otc_facebook_url and the same data type and category as the two above.
                /// </summary>
                public static EnterprisePropertyDefinition FacebookUrl
                {
                    get
                    {
                        return new EnterprisePropertyDefinition()
                        {
                            Id = new Guid("85a80bf9-7d51-47da-a574-24ea9b6b7034"),
                            Title = new MultilingualString()
                            {
                                { LanguageTag.English, "$Localize:CalraraTeamCollaboration.TeamCollaborationApp.EnterpriseProperties.Facebook;" }
                            },
                            InternalName = "otc_facebook_url",
                            EnterprisePropertyDataTypeId = EnterprisePropertyDataTypes.Text.Id,
                            BuiltIn = true,
                            EnterprisePropertyCategoryId = TeamWorkPropertyCategory.Id
                        };
                    }
                }

                /// <summary>
                /// Holds only an internal name, with no definition object like the properties
                /// above.
                /// </summary>
                public static class LastVisited
                {
                    /// <summary>
                    /// A const, so this text is compiled into callers. The whole string, including
                    /// its GUID-like suffix, is the name.
                    /// </summary>
                    public const string InternalName = "LastVisited25a11219-15f2-435f-9007-4ce746c83726";
                }
            }

            public static class AppDefinitionIds
            {
                /// <summary>
                /// Parses TeamWorkAppAsString on every read. Because that string is a static field
                /// and not a const, callers read it at run time and need no rebuild when it
                /// changes.
                /// </summary>
                public static Guid TeamWorkApp
                {
                    get { return new Guid(TeamWorkAppAsString); }
                }

                /// <summary>
                /// Declared after TeamWorkApp with no ill effect, because the property reads this
                /// field only when called, after static initialization.
                /// </summary>
                public static string TeamWorkAppAsString = "d2240d7b-af3c-428c-bae8-5b8bfc08e3ac";
            }
        }

        public static class SetupWizard
        {
            /// <summary>
            /// Appends the transaction id to "owp_setupwizard_", so transaction "42" gives
            /// "owp_setupwizard_42". A null id concatenates as an empty string and returns the bare
            /// prefix.
            /// </summary>
            public static string GetProvisioningSettingsKey(string transactionId)
            {
                return "owp_setupwizard_" + transactionId;
            }

            /// <summary>
            /// The field is readonly, so this key cannot be reassigned after type initialization.
            /// </summary>
            public static readonly string ProvisioningTransactionIdKey = "owp_setupwizard_transactionid";
        }

        /// <summary>
        /// A non-static class, but every member is static, so no instance is needed to use it.
        /// </summary>
        public class MSTeamDefaultLayoutSettings
        {
            /// <summary>
            /// Interpolating a Guid uses its default format of lowercase hex with hyphens. The key
            /// is "teamwork_msteam_defaultlayout_" followed by those 36 characters, one key per app
            /// instance.
            /// </summary>
            public static string GetSettingsKey(Guid appInstanceId)
            {
                return $"teamwork_msteam_defaultlayout_{appInstanceId}";
            }

            /// <summary>
            /// Holds the same text as SetupWizard.ProvisioningTransactionIdKey.
            /// </summary>
            public static readonly string ProvisioningTransactionIdKey = "owp_setupwizard_transactionid";
        }

        public static class WorkplaceServices
        {
            public static class WebApp
            {
                /// <summary>
                /// Returns a literal string. Id parses it on each read, and
                /// TeamWorkPropertyCategory takes its CalraraServiceId from that Id.
                /// </summary>
                public static string IdAsString
                {
                    get { return "39df27aa-95f1-4a23-b3f6-8b231afcda82"; }
                }
                public static Guid Id
                {
                    get { return new Guid(IdAsString); }
                }

                public static class ManifestIds
                {
                    public static class WorkplaceGroupManifests
                    {
                        /// <summary>
                        /// These are static Guid fields, so they are parsed once during type
                        /// initialization, not on every read like the Id properties.
                        /// </summary>
                        public static Guid WorkplaceCommon = new Guid("0588ce97-88d8-4903-8406-9310553ba4d7");
                        public static Guid WorkplaceHeader = new Guid("007256e4-dbb7-4243-b437-c571b8b09323");
                    }

                    public static class WorkplaceWebComponentManifests
                    {
                        public static Guid TeamworkRenderer = new Guid("01d197fb-39b8-4921-89e8-c8f865b6fcb0");
                        public static Guid MSTeamTabLayoutConfiguration = new Guid("104760a6-6754-4bbb-8325-4e42bef75b8a");

                    }
                }
            }

            /// <summary>
            /// Follows the same pattern as WebApp: a literal IdAsString and an Id property that
            /// parses it on each access.
            /// </summary>
            public static class Worker
            {
                public static string IdAsString
                {
                    get { return "4d176592-779c-45f9-ad00-1d3160818a56"; }
                }
                public static Guid Id
                {
                    get { return new Guid(IdAsString); }
                }
            }
        }

        /// <summary>
        /// Each nested class pairs a literal IdAsString with an Id that parses it. The group is
        /// separate from TeamWork.Features, which keeps its value as a const string instead.
        /// </summary>
        public static class Features
        {
            public static class SPTeamSiteSync
            {
                public static string IdAsString
                {
                    get { return "8deddbc9-4142-4da9-aa09-d4ca57b0de98"; }
                }
                public static Guid Id
                {
                    get { return new Guid(IdAsString); }
                }
            }

            public static class AutomaticTeamworkGovernance
            {
                public static string IdAsString
                {
                    get { return "eb392913-bfe9-435b-874b-47d8d15f157c"; }
                }
                public static Guid Id
                {
                    get { return new Guid(IdAsString); }
                }
            }

            public static class ShowNavigationBar
            {
                public static string IdAsString
                {
                    get { return "fd86ca16-e6fd-42ed-b11e-5e8267cda628"; }
                }
                public static Guid Id
                {
                    get { return new Guid(IdAsString); }
                }
            }

            public static class TeamworkAppContextProvisioning
            {
                public static string IdAsString
                {
                    get { return "5e6e612b-17f2-4b37-8230-25a307689717"; }
                }
                public static Guid Id
                {
                    get { return new Guid(IdAsString); }
                }
            }

            public static class YammerIntegration
            {
                public static string IdAsString
                {
                    get { return "b8b09c2b-b7a4-447b-b6b9-fdd8a16bab0c"; }
                }
                public static Guid Id
                {
                    get { return new Guid(IdAsString); }
                }
            }
            public static class FacebookWorkplaceIntegration
            {
                public static string IdAsString
                {
                    // Written in uppercase hex. Guid parsing ignores case, so Id equals the
                    // lowercase form, but a string comparison against IdAsString is
                    // case-sensitive.
                    get { return "8D243613-9966-4D10-AE7D-CD3938DA47AF"; }
                }
                public static Guid Id
                {
                    get { return new Guid(IdAsString); }
                }
            }


            public static class MsTeamsPushNotification
            {
                public static string IdAsString
                {
                    get { return "d2542bf4-942f-4732-b9fc-0bfc6472180b"; }
                }
                public static Guid Id
                {
                    get { return new Guid(IdAsString); }
                }
            }
            public static class SignOffRequest
            {
                public static string IdAsString
                {
                    get { return "51318721-4c03-43c6-950f-ccad11dbc9e0"; }
                }
                public static Guid Id
                {
                    get { return new Guid(IdAsString); }
                }
            }

        }

        public static class Security
        {
            /// <summary>
            /// Role ids are stored as const strings and never parsed in this class, so a value is
            /// checked as a Guid only where a caller converts it.
            /// </summary>
            public static class Roles
            {
                public const string SharedLinksTenantAdmin = "9d87e455-ed2b-4891-9738-cb014c9bb4db";
                public const string SharedLinksBPAdmin = "778c0d53-23ec-4874-8843-86c6c9e55009";

                public const string AnnouncementsTenantAdmin = "ae9cc8d3-f47f-49e5-81ad-633d428a2a26";
                public const string AnnouncementsBPAdmin = "5fa0ced5-f7ab-4c7a-99d9-1f291cb08cc1";

                public const string SearchBPAdmin = "affe1bd8-b534-459b-bdd5-f11e5a2d1d73";
                public const string GlobalSignOffRequestAdmin = "d20507d0-41c0-43a2-8ffc-13e923362f9d";

                public const string AnalyticsBPReader = "ab0d9a26-a89a-4117-bfee-0e3013e456e1";
            }
        }
    }
}

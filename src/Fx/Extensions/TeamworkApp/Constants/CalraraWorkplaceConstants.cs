namespace Calrara.Workplace.Fx.Extensions.TeamworkApp.Constants
{
    public static class CalraraWorkplaceConstants
    {
        /// <summary>
        /// The kind of space a teamwork app template makes or attaches; a template names one of these as its
        /// resource type.
        /// </summary>
        public static class TeamworkAppResourceTypeIds
        {
            public static readonly Guid M365Group = new Guid("865e9dc4-ebec-4e90-a845-1d5abe1c07a0");
            public static readonly Guid SharePointTeamSite = new Guid("f122557f-3b07-4169-984f-f5711f8f648e");
            public static readonly Guid YammerGroup = new Guid("50ed8b74-5079-4bee-946d-6d322d14dad9");
            public static readonly Guid MicrosoftTeam = new Guid("78e31c95-22b4-46c7-9e15-873d87a367f6");
            public static readonly Guid FacebookWorkplaceGroup = new Guid("878a669d-5c73-4e7f-aaa6-79ca079878cb");
        }
    }
}

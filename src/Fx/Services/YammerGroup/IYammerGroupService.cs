/*
 * Declares the contract for creating a Yammer group for an owner under a profile, either private
 * or not and with an optional sensitivity label, returning a YammerGroupResult.
 */
using Microsoft.SharePoint.Client;
using Calrara.Fx.Models.Identities;
using Calrara.Workplace.Models.TeamWork.YammerGroup;
using System;
using System.Threading.Tasks;

namespace Calrara.Workplace.Fx.Services.YammerGroup
{
    public interface IYammerGroupService
    {
        [Obsolete("Use with caution, use for legacy feature where Yammer client-id not rely on the Profile secrets configuration.")]
        ValueTask<YammerGroupResult> CreateYammerGroupAsync(string groupName, UserIdentity owner, bool isPrivate, Guid profileId, string yammerClientId, Guid? sensitivityLabelId = null);
        /// <summary>
        /// Same as the overload above, but without an explicit Yammer client id.
        /// </summary>
        ValueTask<YammerGroupResult> CreateYammerGroupAsync(string groupName, UserIdentity owner, bool isPrivate, Guid profileId, Guid? sensitivityLabelId = null);
     }
}

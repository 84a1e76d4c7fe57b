/*
 * Declares the announcements service, which covers announcements, their statuses and types, and
 * per-user announcement records. Announcements, statuses and types each have single get, list,
 * add, update and remove calls. Adds take a profile id, and so does the announcement update. The
 * status and type updates take only the entity.
 */
using Calrara.Workplace.Models.Announcements;

namespace Calrara.Workplace.Fx.Services.Announcements;

public interface IAnnouncementsService
{
    ValueTask<Announcement> GetAnnouncement(Guid id, Guid? profileId = default);
    ValueTask<IList<Announcement>> GetAllAnnouncements();
    /// <summary>
    /// Priority may be null. getOnlyActive and includeTenant default to false, so a caller who
    /// passes only the profile and priority gets neither filter switched on.
    /// </summary>
    ValueTask<IList<Announcement>> GetAnnouncementsByCondition(Guid businessProfileId, AnnouncementPriorities? priority, bool getOnlyActive = false, bool includeTenant = false);
    ValueTask<Announcement> AddAnnouncement(Announcement announcement, Guid profileId);
    ValueTask UpdateAnnouncement(Announcement announcement, Guid profileId);
    ValueTask RemoveAnnouncement(Guid id);
    ValueTask<AnnouncementFormPopulation> GetAnnouncementFormPopulation(Guid? id, Guid? businessProfileId = default);
    ValueTask<IList<Announcement>> GetAnnouncementsByModifiedAt(DateTimeOffset? modifiedAt, Guid? businessProfileId = default);
    ValueTask<AnnouncementStatus> GetAnnouncementStatusById(Guid id, Guid? profileId = default);
    ValueTask<IList<AnnouncementStatus>> GetAnnouncementStatuses(Guid? businessProfileId);
    ValueTask<AnnouncementStatus> AddAnnouncementStatus(AnnouncementStatus announcementStatus, Guid profileId);
    ValueTask UpdateAnnouncementStatus(AnnouncementStatus announcementStatus);
    ValueTask RemoveAnnouncementStatus(Guid id);
    ValueTask<AnnouncementType> GetAnnouncementTypeById(Guid id, Guid? profileId = default);
    ValueTask<IList<AnnouncementType>> GetAnnouncementTypes(Guid? businessProfileId);
    ValueTask<AnnouncementType> AddAnnouncementType(AnnouncementType announcementType, Guid profileId);
    ValueTask UpdateAnnouncementType(AnnouncementType announcementType);
    ValueTask RemoveAnnouncementType(Guid id);
    /// <summary>
    /// Adding and validating take the same UserAnnouncementRequest type and both return a list, so
    /// one request can yield several UserAnnouncement records.
    /// </summary>
    ValueTask<IList<UserAnnouncement>> AddNewUserAnnouncement(UserAnnouncementRequest userAnnouncementRequest);
    ValueTask<IList<UserAnnouncement>> GetUserAnnouncements(Guid announcementId);
    ValueTask<IList<UserAnnouncement>> ValidateUserAnnouncements(UserAnnouncementRequest userAnnouncementInfo);
}

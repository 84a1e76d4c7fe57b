using Calrara.Fx.Models.Identities;

namespace Calrara.Workplace.Models.Announcements;

/// <summary>
/// Sent to the service as its int value.
/// </summary>
public enum AnnouncementPriorities
{
    Low = 1,
    Normal = 2,
    High = 3
}

public class Announcement
{
    public Guid Id { get; set; }
    public AnnouncementPriorities Priority { get; set; }
    public bool IsActive { get; set; }
    public DateTimeOffset? ModifiedAt { get; set; }
}

public class AnnouncementType
{
    public Guid Id { get; set; }
}

public class AnnouncementStatus
{
    public Guid Id { get; set; }
}

/// <summary>
/// What an announcement form shows: the announcement, and the types and statuses of its profile.
/// </summary>
public class AnnouncementFormPopulation
{
    public Announcement Announcement { get; set; }
    public IList<AnnouncementType> AnnouncementTypes { get; set; }
    public IList<AnnouncementStatus> AnnouncementStatuses { get; set; }
}

public class UserAnnouncement
{
    public Guid AnnouncementId { get; set; }
    public UserIdentity User { get; set; }
}

public class UserAnnouncementRequest
{
    public Guid AnnouncementId { get; set; }
    public List<UserIdentity> Users { get; set; }
}

/*
 * Values 1 to 3 match ProjectLinkStatus; Cancelled 4 shares Deleted's number.
 */
namespace BRIRIBEX.Model.Enum
{
    public enum ProjectLinkInviteResolution
    {
        Accepted = 1,
        Overdue = 2,
        Rejected = 3,
        Cancelled = 4
    }
}

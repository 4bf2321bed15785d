/*
 * Package issue statuses numbered 1 to 7 with no zero member, so a default value matches none.
 */
namespace BRIRIBEX.Model.Enum
{
    /// <summary>
    /// Issue package status
    /// </summary>
    public enum IssueStatus
    {
        NotIssued = 1,
        BeingIssued = 2,
        Issued = 3,
        SentForReview = 4,
        Recalled = 5,
        IssuedAndReacted = 6,
        ReceivedForReview = 7
    }
}

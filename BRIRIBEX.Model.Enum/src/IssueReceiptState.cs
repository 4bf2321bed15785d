/*
 * Issue receipt states, numbered 1 to 3 with no zero member.
 */
namespace BRIRIBEX.Model.Enum
{
    public enum IssueReceiptState
    {
        InProgress = 1,
        Done = 2,
        Failed = 3
    }
}

/*
 * Kinds of issue request, numbered 1 to 4 with no zero member.
 */
namespace BRIRIBEX.Model.Enum
{
    public enum IssueRequestType
    {
        StartIssue = 1,
        CheckStatus = 2,
        CancelIssuing = 3,
        TaskResponse = 4
    }
}

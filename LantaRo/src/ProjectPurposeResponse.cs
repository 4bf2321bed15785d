/*
 * The response entry of a project purpose, linked back to its purpose through the same
 * relationship that ProjectPurpose.Responses uses.
 */
using WSGSharp;

namespace LantaRo
{
    public class ProjectPurposeResponse : PurposeResponse
    {
        [RelatedClass("PckgPrpTmpl_Resps", "PckgPurpTmpl", Direction.Backward)]
        public ProjectPurpose Purpose { get; set; }
    }
}

/*
 * A purpose defined for a project, with its responses, its owning project, the outgoing packages
 * that use it and a sequence number.
 */
using BRIRIBEX.Model.Enum;
using WSGSharp;

namespace LantaRo
{
    public class ProjectPurpose : Purpose
    {
        [RelatedClass("PckgPrpTmpl_Resps", "PckgPurpTmplResp", Direction.Forward)]
        public ProjectPurposeResponse[] Responses;

        [RelatedClass("Proj_PckgPrpTmpl", "Proj", Direction.Backward)]
        public Project Project { get; set; }

        [RelatedClass("PckgPrpTmpl_OP", "OP", Direction.Forward)]
        public OutgoingPackage[] Packages { get; set; }

        public int SequenceNumber { get; set; }
    }
}

/*
 * Declares a link from a project to another project, a link-or-invite view that carries a status,
 * and a class wrapper with no members beyond its constructor. Both entities relate through
 * RelatedClass attributes to their Project and to the ProjectParticipant who created them.
 */
using System;
using System.Linq.Expressions;
using WSGSharp;

namespace LantaRo {

    /// <summary>
    /// LinkedProjectId is a non-nullable Guid here, unlike in ProjectLinkOrInvite, while InviteId
    /// may be null.
    /// </summary>
    public class ProjectLink : BtsEntity {

        public string LinkedProjectCompanyName { get; set; }
        public string LinkedProjectName { get; set; }
        public string LinkedProjectContactPersonEmail { get; set; }
        public Guid LinkedProjectId { get; set; }

        public Guid? InviteId { get; set; }
        public bool IsEnabled { get; set; }

        // ownership 

        [RelatedClass(name: "Proj_ProjLnkProj", className: "Proj", multiplicity: Multiplicity.OneOrMany, isHardAttachment: false)]
        public Project Project { get; set; }

        [RelatedClass(name: "ProjParticipant_ProjLnkProjs__CreatedBy", className: "ProjParticipant", multiplicity: Multiplicity.OneOrMany, isHardAttachment: false)]
        public ProjectParticipant CreatedBy { get; set; }
    };

    /// <summary>
    /// Has the same fields as ProjectLink, except that LinkedProjectId is nullable and a Status
    /// enum replaces IsEnabled.
    /// </summary>
    public class ProjectLinkOrInvite : BtsEntity {
        public string LinkedProjectCompanyName { get; set; }
        public string LinkedProjectName { get; set; }
        public string LinkedProjectContactPersonEmail { get; set; }
        public Guid? LinkedProjectId { get; set; }

        public Guid? InviteId { get; set; }
        public BRIRIBEX.Model.Enum.ProjectLinkStatus Status { get; set; }

        // ownership 

        [RelatedClass(name: "Proj_ProjLnkProjOInvs", className: "Proj", multiplicity: Multiplicity.OneOrMany, isHardAttachment: false)]
        public Project Project { get; set; }

        [RelatedClass(name: "ProjParticipant_ProjLnkProjOInvs__CreatedBy", className: "ProjParticipant", multiplicity: Multiplicity.OneOrMany, isHardAttachment: false)]
        public ProjectParticipant CreatedBy { get; set; }
    };

    /// <summary>
    /// Adds nothing to Class&lt;ProjectLink&gt; beyond passing the client and the class name to its
    /// constructor.
    /// </summary>
    public class ProjectLinkClass : Class<ProjectLink> {
        public ProjectLinkClass (Client client, string className) : base (client, className) {
            
        }
    }
}

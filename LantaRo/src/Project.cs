/*
 * Models a project entity whose plain properties hold scalar data and whose RelatedClass-tagged
 * properties name a relationship class and the related class to link. Related collections are
 * arrays, while the manager, controller, owner, statistics and current matrix are single
 * references. Each statistics class points back to the project with the same relationship name and
 * Direction.Backward, so both ends describe one link.
 */
using System;
using System.Collections.Generic;
using WSGSharp;

namespace LantaRo
{
  public class Project : BtsEntity
  {
    public string Uri { get; set; }
    public string BentleyConnectKey { get; set; }
    public string Name { get; set; }

    public bool IsEnabled { get; set; }

    public string Code { get; set; }

    [RelatedClass("Proj_Attrs","Attr")]
    public ProjectAttribute[] Attributes { get; set; }

    /// <summary>
    /// Has no RelatedClass attribute, so unlike the collections around it, it is not tied to a
    /// relationship name.
    /// </summary>
    public List<Classification> Classifications { get; set; }

    public bool IsClassificationRequired { get; set; }

    [RelatedClass("Proj_ProjParts", "ProjParticipant")]
    public ProjectParticipant[] ProjectParticipants { get; set; }

    /// <summary>
    /// Direction.Backward marks this side as the target of the relationship, so a single
    /// participant is exposed here.
    /// </summary>
    [RelatedClass("ProjParticipant_Proj_ProjMngr", "ProjParticipant", Direction.Backward)]
    public ProjectParticipant ProjectManager { get; set; }

    /// <summary>
    /// Uses the same participant class as ProjectManager but a different relationship name, so the
    /// two roles stay separate links.
    /// </summary>
    [RelatedClass("ProjParticipant_Proj_DocCntrl", "ProjParticipant", Direction.Backward)]
    public ProjectParticipant DocumentController { get; set; }

    [RelatedClass("Own_Projs", "Owner", Direction.Backward)]
    public Owner Owner { get; set; }

		[RelatedClass("Proj_PckgItemAttrTmplsSet", "PckgItemAttrTmplsSet")]
    public ProjectPackageItemAttributeTemplatesSet[] PackageItemAttributeTemplatesSets { get; set; }

    [RelatedClass("Proj_PckgPrpTmpl", "PckgPurpTmpl")]
    public ProjectPurpose[] Purposes { get; set; }

    [RelatedClass("Proj_IPs", "IP")]
    public IncomingPackage[] IncomingPackages { get; set; }

    [RelatedClass("Proj_NotSet", "NotifSetting")]
    public NotificationSetting[] NotificationSettings { get; set; }

    [RelatedClass("Proj_ProjNumSet","ProjNumSet")]
    public ProjectNumberingSetting[] NumberingSettings { get; set; }

    [RelatedClass("Proj_OPs", "OP")]
    public OutgoingPackage[] OutgoingPackages { get; set; }
		
		[RelatedClass("Proj_ProjLnkProj", "ProjLnkProj")]
		public ProjectLink[] ProjectLinks { get; set; }		

		[RelatedClass("Proj_ProjCovLetTmpl", "ProjCovLetTmpl")]
		public ProjectCoverLetterTemplate[] CoverLetterTemplates { get; set; }		

		[RelatedClass("Proj_ProjLnkProjOInvs", "ProjLnkProjOInv")]
		public ProjectLinkOrInvite[] ProjectLinksAndInvites { get; set; }		

		/// <summary>
		/// Has the same relationship name as ProjectOutgoingPackageStats.Project, here seen from
		/// the project side.
		/// </summary>
		[RelatedClass("Proj_ProjOPStats", "ProjOPStats")]
		public ProjectOutgoingPackageStats OutStats { get; set; }
		
		[RelatedClass("Proj_ProjInPckgStats", "ProjInPckgStats")]
		public ProjectIncomingPackageStats InStats { get; set; }
				
    /// <summary>
    /// Forward yet single-valued, so the direction alone does not decide between an array and a
    /// single reference.
    /// </summary>
    [RelatedClass("Proj_DxM", "DxM", Direction.Forward)]
    public DxMatrix CurrentDxMatrix { get; set; }

    /// <summary>
    /// Nested type holding only the value string of each classification entry.
    /// </summary>
    public class Classification
    {
      public string Value { get; set; }
    }
  }
}

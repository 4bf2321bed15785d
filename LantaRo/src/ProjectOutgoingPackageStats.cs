/*
 * Holds due and overdue outgoing package counts, plus draft counts, linked back to one project.
 */
using WSGSharp;


namespace LantaRo
{
	public class ProjectOutgoingPackageStats : BtsEntity
	{
    [RelatedClass("Proj_ProjOPStats", "Proj", Direction.Backward)]
		public Project Project { get; set; }
		
		public int DueCount { get; set; }
		public int OverdueCount { get; set; }
		public int DraftsDueCount { get; set; }
		public int DraftsOverdueCount { get; set; }
		
	}
}

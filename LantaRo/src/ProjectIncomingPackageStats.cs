/*
 * Holds due and overdue incoming package counts, linked back to one project.
 */
using WSGSharp;


namespace LantaRo
{
	public class ProjectIncomingPackageStats : BtsEntity
	{
    [RelatedClass("Proj_ProjInPckgStats", "Proj", Direction.Backward)]
		public Project Project { get; set; }
		
		public int DueCount { get; set; }
		public int OverdueCount { get; set; }
		
	}
}

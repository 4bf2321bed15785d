namespace BRIRIBEX.Model.Enum
{
    /// <summary>
    /// ProjectWise user role.
    /// </summary>
    public enum ProjectParticipantRole
    {
        /// <summary>
        /// Manager.
        /// </summary>
        ProjectManager = 1,

        /// <summary>
        /// Administrator.
        /// </summary>
        DocumentController = 2,

        /// <summary>
        /// User.
        /// </summary>
        TeamMember = 3
    }
}

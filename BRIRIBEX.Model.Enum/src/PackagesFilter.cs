namespace BRIRIBEX.Model.Enum
{
    /// <summary>
    /// Packages filter
    /// </summary>
    public enum PackagesFilter
    {
        /// <summary>
        /// Show packages not in "Archived" MyOutbox State
        /// </summary>
        AllExceptArchived = 1,

        /// <summary>
        /// Show packages waiting my response
        /// </summary>
        AssignedToMe = 2,

        /// <summary>
        /// Show all packages
        /// </summary>
        AllWithArchived = 3,

        /// <summary>
        /// Show packages in "Completed" MyOutbox State
        /// </summary>
        Completed = 4,

        // Package fields that a client filter name of Operations.ClientFilterToServer maps to
        OutOfDate,
        State,
        Type,
        ExtendedDescription,
        RemoteNumber,
        RFITitle,
        RelatedOutgoing,
        Stakeholder
    }
}

namespace BRIRIBEX.Model.Enum
{
    /// <summary>
    /// Type of package direction to tenant.
    /// </summary>
    public enum PackageDirectionType
    {
        /// <summary>
        /// Direction is relative to the current tenant, not to the package sender.
        /// </summary>
        Incoming = 1,

        /// <summary>
        /// The same package can be Outgoing for one tenant and Incoming for another.
        /// </summary>
        Outgoing = 2
    }
}

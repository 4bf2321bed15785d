namespace BRIRIBEX.Model.Enum
{
    /// <summary>
    ///     Defines requeste types for the service communicator.
    /// </summary>
    public enum ServiceCommunicatorRequestType
    {
        /// <summary>
        /// Request kinds sent to the service communicator.
        /// </summary>
        CheckReact = 1,
        Cancel = 2
    }
}

/*
 * Lists reasons an operation is denied, numbered 1 to 6; a zero value names no reason.
 */
namespace BRIRIBEX.Model.Enum
{
    /// <summary>
    /// Operation denied reason enumeration.
    /// </summary>
    public enum ForbidReason
    {
        RecalledTransmittal = 1,

        NotAcknowledgedCurrentRecipient = 2,

        NoneAcknowledgementsForAdmin = 3,

        NotAcknowledgedParticipants = 4,

        RecalledRfi = 5,

        NotAcknowledgedMainRecipient = 6
    }
}

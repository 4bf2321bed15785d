/*
 * RFI form of IncomingTransmittal with no added fields; ReceiveRfi uses it as its Package.
 */
namespace BRIRIBEX.Audit
{
    public class IncomingRfi : IncomingTransmittal
    {
    }
}

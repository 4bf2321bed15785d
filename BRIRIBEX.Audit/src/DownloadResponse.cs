/*
 * Adds nothing to DownloadContent; its class name gives it a separate key in
 * AuditDataDeserializer.
 */
namespace BRIRIBEX.Audit
{
    public class DownloadResponse : DownloadContent
    {
    }
}

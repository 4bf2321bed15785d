/*
 * Worker roles numbered 0 to 4; a default value means PackageCompressor.
 */
namespace BRIRIBEX.Model.Enum
{
    public enum WorkerRoles
    {
        PackageCompressor = 0,

        CompressedFileProcessor = 1,

        MessageComposer = 2,

        SchedulerDispatcher = 3,

        CoverLetterGenerator = 4
    }
}

/*
 * Adds the RFI question file id to a DownloadContent record.
 */
using System;

namespace BRIRIBEX.Audit
{
    public class DownloadRFIQuestionFile : DownloadContent
    {
        public Guid QuestionFileId { get; set; }
    }
}

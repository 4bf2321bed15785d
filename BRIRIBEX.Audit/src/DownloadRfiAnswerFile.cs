/*
 * Adds the answer file id and the answer iteration to a DownloadContent record; its lookup key is
 * the class name DownloadRFIAnswerFile.
 */
using System;

namespace BRIRIBEX.Audit
{
    public class DownloadRFIAnswerFile : DownloadContent
    {
        public Guid AnswerFileId { get; set; }

        public int AnswerIteration { get; set; }
    }
}

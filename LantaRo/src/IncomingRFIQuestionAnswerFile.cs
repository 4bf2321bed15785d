/*
 * Link entity joining one File to one incoming RFI question answer through backward relationships;
 * its Class type reads these links through the GetClass base, given a client and class name.
 */
using WSGSharp;

namespace LantaRo
{
    public class IncomingRFIQuestionAnswerFile : BtsEntity
    {
        [RelatedClass("File_IncRFIQstnAnswrFls", "File", Direction.Backward, false)]
        public File File { get; set; }

        [RelatedClass("IncRFIQstnAnswr_IncRFIQstnAnswrFls", "IncRFIQstnAnswr", Direction.Backward, false)]
        public IncomingRFIQuestionAnswer Answer { get; set; }
    }

    /// <summary>
    /// RFI answer file classes.
    /// </summary>
    public class IncomingRFIQuestionAnswerFileClass : GetClass<IncomingRFIQuestionAnswerFile>
    {
        public IncomingRFIQuestionAnswerFileClass(Client client, string className) : base(client, className) { }
    }
}

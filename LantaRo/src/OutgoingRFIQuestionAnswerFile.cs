/*
 * Link entity pairing one File with one outgoing RFI question answer through backward
 * relationships. Its Class type is built on GetClass, while OutgoingRFIQuestionFileClass uses
 * CreateGetDeleteClass and adds Create methods.
 */
using WSGSharp;

namespace LantaRo
{
    public class OutgoingRFIQuestionAnswerFile : BtsEntity
    {
        [RelatedClass("File_OutRFIQstnAnswrFls", "File", Direction.Backward, false)]
        public File File { get; set; }

        [RelatedClass("OutRFIQstnAnswr_OutRFIQstnAnswrFls", "OutRFIQstnAnswr", Direction.Backward, false)]
        public OutgoingRFIQuestionAnswer Answer { get; set; }
    }

    /// <summary>
    /// Outgoig RFI answer file classes.
    /// </summary>
    public class OutgoingRFIQuestionAnswerFileClass : GetClass<OutgoingRFIQuestionAnswerFile>
    {
        public OutgoingRFIQuestionAnswerFileClass(Client client, string className) : base(client, className) { }
    }
}

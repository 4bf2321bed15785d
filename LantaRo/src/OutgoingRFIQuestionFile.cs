/*
 * Models the link between a File and an outgoing RFI question and lets callers create that link
 * from two ids. OutgoingRFIQuestionFileClass inherits create, get and delete from
 * CreateGetDeleteClass. It adds a Create that takes an optional token, plus a CreateRequest that
 * returns a request message built from the same data.
 */
using System;
using System.Linq.Expressions;
using WSGSharp;

namespace LantaRo
{
    public class OutgoingRFIQuestionFile : BtsEntity
    {
        /// <summary>
        /// Both relationships point backward, from this link to the file and to the question.
        /// </summary>
        [RelatedClass("File_OutRFIQstnFls", "File", Direction.Backward, false)]
        public File File { get; set; }

        [RelatedClass("OutRFIQstn_OutRFIQstnFls", "OutRFIQstn", Direction.Backward, false)]
        public OutgoingRFIQuestion Question { get; set; }
    }

    /// <summary>
    /// Outgoing RFI question file classes.
    /// </summary>
    public class OutgoingRFIQuestionFileClass : CreateGetDeleteClass<OutgoingRFIQuestionFile>
    {
        public OutgoingRFIQuestionFileClass(Client client, string className) : base(client, className) { }

        /// <summary>
        /// Create the question file entity.
        /// </summary>
        /// <returns>The create.</returns>
        /// <param name="repositoryId">Repository identifier.</param>
        /// <param name="fileId">File identifier.</param>
        /// <param name="questionId">Question Identifier.</param>
        /// <param name="authenticationToken">Authentication token.</param>
        public OutgoingRFIQuestionFile Create(string repositoryId, Guid fileId, Guid questionId, string authenticationToken = null)
        {
            // Both related ends are stubs holding only an Id, and the selector names exactly File
            // and Question, the two members set here.
            var createObject = new OutgoingRFIQuestionFile { File = new File { Id = fileId }, Question = new OutgoingRFIQuestion { Id = questionId } };
            return this.Create(
                repositoryId, 
                createObject, 
                x => new { x.File, x.Question },
                authenticationToken);
        }

        public ICreateRequestMessage<OutgoingRFIQuestionFile> CreateRequest(string repositoryId, Guid fileId, Guid questionId)
        {
            // Built the same way as Create's object, so changes to the linked members belong in
            // both methods.
            var createObject = new OutgoingRFIQuestionFile { File = new File { Id = fileId }, Question = new OutgoingRFIQuestion { Id = questionId } };
            return m_client.CreateRequest(
                createObject, 
                x => new { x.File, x.Question },
                repositoryId,
                true);
        }
    }
}

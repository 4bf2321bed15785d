/*
 * Models a binding of a repository File to a URL with a source type, a source flag and a revision,
 * and builds the calls that create it. Both the direct create and the request builder fill one
 * FileBinding whose File carries just the target id. They then hand it to base-class helpers,
 * along with an anonymous-type projection naming the five properties to send.
 */
using System;
using System.Linq.Expressions;
using WSGSharp;

namespace LantaRo {

    /// <summary>
    /// Links a File to BindingUrl; the File relation is declared through the RelatedClass attribute
    /// rather than through a plain id field.
    /// </summary>
    public class FileBinding : BtsEntity {

        public string BindingUrl { get; set; }
        public BRIRIBEX.Model.Enum.FileSourceType BindingType { get; set; }
        public bool IsSource { get; set; }
        public int Revision { get; set; }

        // ownership 

        [RelatedClass(name: "File_BF", className: "File", multiplicity: Multiplicity.OneOrMany, isHardAttachment: false)]
        public File File { get; set; }
    };

    public class FileBindingClass : Class<FileBinding> {

        public FileBindingClass (Client client, string className) : base (client, className) {
            
        }

        /// <summary>
        /// Revision defaults to zero and isSource to false, and both are sent with the file, type
        /// and URL.
        /// </summary>
        public FileBinding Create(string repositoryId, Guid fileId, string bindingUrl, BRIRIBEX.Model.Enum.FileSourceType bindingType, bool isSource = false, int revision = 0, string authenticationToken = null) {

            // The related File is a bare instance holding only fileId, which is enough to
            // reference an existing file in the request.
            FileBinding instance = new FileBinding() {
                BindingUrl = bindingUrl,
                BindingType = bindingType,
                File = new File(){
                    Id = fileId
                },
                IsSource = isSource,
                Revision = revision
            };

            // The projection lists what travels with the create, so a new property would need
            // adding here and in CreateRequest.
            return Create(repositoryId: repositoryId, input: instance,
                propertyAccessExpression: x => new {
                    x.File,
                    x.BindingType,
                    x.BindingUrl,
                    x.IsSource,
                    x.Revision
                }, authenticationToken: authenticationToken);
            
        }

        public ICreateRequestMessage<FileBinding> CreateRequest(string repositoryId, Guid fileId, string bindingUrl, BRIRIBEX.Model.Enum.FileSourceType bindingType, bool isSource = false, int revision = 0) {

            FileBinding instance = new FileBinding() {
                BindingUrl = bindingUrl,
                BindingType = bindingType,
                File = new File(){
                    Id = fileId
                },
                IsSource = isSource,
                Revision = revision
            };
            
            // Uses the base class request helper with the same properties as Create.
            return CreateRequest(repositoryId: repositoryId, input: instance,
                inExpression: x => new {
                    x.File,
                    x.BindingType,
                    x.BindingUrl,
                    x.IsSource,
                    x.Revision
                });
        }
    }
}

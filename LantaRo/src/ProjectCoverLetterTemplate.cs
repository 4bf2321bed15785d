/*
 * Defines a cover letter template that belongs to a project and is backed by a file, together with
 * the calls that create it. Create sends the instance through the base helper, while CreateRequest
 * asks the client for an unsent message. Both reference the project and the file by id only, and
 * both project the same four properties.
 */
using System;
using System.Linq.Expressions;
using WSGSharp;

namespace LantaRo {

    /// <summary>
    /// Two RelatedClass properties tie each template to one Project and one File.
    /// </summary>
    public class ProjectCoverLetterTemplate : BtsEntity {

        public bool IsDefault { get; set; }
        public string Description { get; set; }

        // ownership 

        [RelatedClass(name: "Proj_ProjCovLetTmpl", className: "Proj", multiplicity: Multiplicity.OneOrMany, isHardAttachment: false)]
        public Project Project { get; set; }

        [RelatedClass(name: "File_ProjCovLetTmpl", className: "File", multiplicity: Multiplicity.OneOrMany, isHardAttachment: false)]
        public File File { get; set; }
    };

    public class ProjectCoverLetterTemplateClass : Class<ProjectCoverLetterTemplate> {

        public ProjectCoverLetterTemplateClass (Client client, string className) : base (client, className) {
            
        }

        /// <summary>
        /// Description and IsDefault are sent with the project and the file.
        /// </summary>
        public ProjectCoverLetterTemplate Create(string repositoryId, Guid projectId, Guid fileId, string description = null, bool isDefault = false, string authenticationToken = null) {
            // Project and File are bare instances with only their ids set; description may be
            // null, and isDefault falls back to false.
            ProjectCoverLetterTemplate instance = new ProjectCoverLetterTemplate() {
                Description = description,
                IsDefault = isDefault,
                Project = new Project(){
                    Id = projectId
                },
                File = new File(){
                    Id = fileId
                }
            };

            // The anonymous projection picks which properties go into the create and must stay in
            // step with the one in CreateRequest.
            return Create(repositoryId: repositoryId, input: instance,
                propertyAccessExpression: x => new {
                    x.Description,
                    x.IsDefault,
                    x.Project,
                    x.File
                }, authenticationToken: authenticationToken);
        }

        /// <summary>
        /// Unsent create message for batching, with the same fields as Create.
        /// </summary>
        public ICreateRequestMessage<ProjectCoverLetterTemplate> CreateRequest(string repositoryId, Guid projectId, Guid fileId, string description = null, bool isDefault = false) {
            ProjectCoverLetterTemplate instance = new ProjectCoverLetterTemplate() {
                Description = description,
                IsDefault = isDefault,
                Project = new Project(){
                    Id = projectId
                },
                File = new File(){
                    Id = fileId
                }
            };

            // Calls the client directly instead of a base CreateRequest helper, passing the same
            // projection as Create.
            return m_client.CreateRequest(input: instance,
                inExpression: x => new {
                    x.Description,
                    x.IsDefault,
                    x.Project,
                    x.File
                }, repositoryId: repositoryId);
        }
    }
}

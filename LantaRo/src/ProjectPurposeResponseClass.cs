/*
 * Creates and deletes responses that belong to a project purpose, with the owner always given as
 * the purpose Id together with its project's Id. Every call builds a template whose Purpose holds
 * a nested Project, and a lambda that flattens them into PurposeId and ProjectId. Create goes
 * through the inherited Create, CreateRequest, Delete and DeleteRequest call m_client directly,
 * and owner updates add the same pair to an expression builder.
 */
using System;
using System.Linq.Expressions;
using WSGSharp;

namespace LantaRo
{
	/// <summary>
	/// Provides access to WSG Classes.
	/// </summary>
	/// <remarks>
	/// <para> The schema description can be found here: 
	/// <see cref="IProjectPurposeResponseClass" />.
	/// </para>
	/// </remarks>
	/// 
    public class ProjectPurposeResponseClass : OwnedClass<ProjectPurposeResponse>
    {
        public ProjectPurposeResponseClass(Client client, string className) : base(client, className) { }

		/// <summary>
		/// Inside the initializer, the left-hand Name and Type are the entity's properties and the
		/// right-hand ones are the parameters of the same names.
		/// </summary>
		public ProjectPurposeResponse Create(string repositoryId, string Name, BRIRIBEX.Model.Enum.ResponseType Type, Guid projectPurposeId, Guid projectId, string authenticationToken = null)
        {
            return Create(repositoryId,
                new ProjectPurposeResponse
                {
                    Name = Name,
Type = Type,
                    Purpose = new ProjectPurpose {Id = projectPurposeId, Project = new Project {Id = projectId}},
                },
                x => new {x.Name, x.Type, PurposeId = x.Purpose.Id, ProjectId = x.Purpose.Project.Id}, authenticationToken);
        }

		/// <summary>
		/// This calls m_client.CreateRequest itself and passes repositoryId after the lambda,
		/// unlike AccountClass, which goes through the inherited CreateRequest.
		/// </summary>
		public ICreateRequestMessage<ProjectPurposeResponse> CreateRequest(string repositoryId, string Name, BRIRIBEX.Model.Enum.ResponseType Type, Guid projectPurposeId, Guid projectId)
        {
            return m_client.CreateRequest(
                new ProjectPurposeResponse
                {
                    Name = Name,
Type = Type,
                    Purpose = new ProjectPurpose {Id = projectPurposeId, Project = new Project {Id = projectId}},
                },
                x => new {x.Name, x.Type, PurposeId = x.Purpose.Id, ProjectId = x.Purpose.Project.Id}, repositoryId, true);
        }


        /// <summary>
        /// The template fills Purpose and its Project so that both members named by the selector
        /// lie on a non-null path.
        /// </summary>
        public override void Delete(string repositoryId, Guid id, string authenticationToken = null)
        {
            m_client.Delete(id.ToString(),
                new ProjectPurposeResponse
                {
                    Purpose = new ProjectPurpose {Id = Guid.Empty, Project = new Project {Id = Guid.Empty}}
                },
                x => new {PurposeId = x.Purpose.Id, ProjectId = x.Purpose.Project.Id},
                repositoryId, authenticationToken, true);
        }

        public override IDeleteRequestMessage<ProjectPurposeResponse> DeleteRequest(string repositoryId, Guid id)
        {
            return m_client.DeleteRequest(id.ToString(),
                new ProjectPurposeResponse
                {
                    Purpose = new ProjectPurpose {Id = Guid.Empty, Project = new Project {Id = Guid.Empty}}
                },
                x => new {PurposeId = x.Purpose.Id, ProjectId = x.Purpose.Project.Id},
                repositoryId, true);
        }

		
        /// <summary>
        /// Adds the same PurposeId and ProjectId pair used by Create and Delete to the builder,
        /// read from a template with the nested path filled.
        /// </summary>
        protected override void AddOwnerUpdateExpression(Guid id, IExpressionBuilder<ProjectPurposeResponse> exprBuilder)
        {
            ProjectPurposeResponse x = new ProjectPurposeResponse
            {
                Purpose = new ProjectPurpose {Id = Guid.Empty, Project = new Project {Id = Guid.Empty}}
            };

            exprBuilder.Add(x, y => new {PurposeId = y.Purpose.Id, ProjectId = y.Purpose.Project.Id});
        }
    }
}

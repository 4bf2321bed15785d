/*
 * Wraps client calls for template sets owned by a project. Create builds an entity linked to a
 * project by id and passes a selector naming the project, type and name. Delete and DeleteRequest
 * pass the entity id with an owner object whose selector picks the project id.
 * AddOwnerUpdateExpression adds the project as owner to an update expression builder.
 */
using System;
using BRIRIBEX.Model.Enum;
using WSGSharp;

namespace LantaRo
{
    public class ProjectPackageItemAttributeTemplatesSetClass : OwnedClass<ProjectPackageItemAttributeTemplatesSet>
    {
        public ProjectPackageItemAttributeTemplatesSetClass(Client client, String className) : base(client, className)
        {
        }

        /// <summary>
        /// The repository id goes in the base Create's entity-id argument, and projectId reaches
        /// the call only through the nested Project reference picked by the selector.
        /// </summary>
        public ProjectPackageItemAttributeTemplatesSet Create(String repositoryId, String name, PackageItemAttributeTemplatesSetType type, Guid projectId, String authenticationToken = null)
        {
            var entityId = repositoryId;
            var entity = new ProjectPackageItemAttributeTemplatesSet { Name = name, Type = type };
            entity.Project = new Project { Id = projectId };
            return Create(entityId, entity, x => new { x.Project, x.Type, x.Name }, authenticationToken);
        }

        /// <summary>
        /// Delete sends the call at once while DeleteRequest returns a message to send later; both
        /// build the same owner object and selector, so a change to one should be made in the
        /// other.
        /// </summary>
        public override void Delete(String repositoryId, Guid id, String authenticationToken = null)
        {
            // Configure owner expression
            var entityId = id.ToString();
            // Create dummy owner entity (search filter)
            var owner = new ProjectPackageItemAttributeTemplatesSet();
            owner.Project = new Project { Id = Guid.Empty };
            {
                m_client.Delete(entityId, owner, x => x.Project.Id, repositoryId, authenticationToken, true);
            }
        }

        public override IDeleteRequestMessage<ProjectPackageItemAttributeTemplatesSet> DeleteRequest(String repositoryId, Guid id)
        {
            // Configure owner expression
            var entityId = id.ToString();
            // Create dummy owner entity (search filter)
            var owner = new ProjectPackageItemAttributeTemplatesSet();
            owner.Project = new Project { Id = Guid.Empty };
            return m_client.DeleteRequest(entityId, owner, x => x.Project.Id, repositoryId, true);
        }

        protected override void AddOwnerUpdateExpression(Guid id, IExpressionBuilder<ProjectPackageItemAttributeTemplatesSet> exprBuilder)
        {
            var owner = new ProjectPackageItemAttributeTemplatesSet { Project = new Project { Id = Guid.Empty } };
            // The selector names the whole Project here, while both delete paths select
            // x.Project.Id.
            exprBuilder.Add(owner, x => x.Project);
        }
    }
}

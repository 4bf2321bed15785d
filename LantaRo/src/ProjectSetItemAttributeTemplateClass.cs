/*
 * Wraps client calls for attribute templates that sit in a template set, which itself belongs to a
 * project, so each call names two levels of owner. Create sends the call through the base Create,
 * while CreateRequest returns a message built by the client. Both select the template's own fields
 * plus the set id and project id under the names SetId and ProjectId. Delete, DeleteRequest and
 * AddOwnerUpdateExpression use an owner object with the same nested set-and-project shape and the
 * same SetId/ProjectId selector.
 */
using System;
using System.Collections.Generic;
using BRIRIBEX.Model.Enum;
using WSGSharp;

namespace LantaRo
{
    public class ProjectSetItemAttributeTemplateClass : OwnedClass<ProjectSetItemAttributeTemplate>
    {
        public ProjectSetItemAttributeTemplateClass(Client client, String className) : base(client, className)
        {
        }

        /// <summary>
        /// The owners are given as two separate ids. For example, setId S and projectId P build
        /// PackageItemAttributeTemplatesSet { Id = S, Project = { Id = P } }, and the selector
        /// reads them back as SetId = S and ProjectId = P next to the template's own fields.
        /// </summary>
        public ProjectSetItemAttributeTemplate Create(String repositoryId, String name, AttributeDataType dataType, FileSystemAttributeType fileSystemAttributeType, Boolean isValueRequired, Boolean isMultiValue, ICollection<PredefinedValue> predefinedValues, Guid setId, Guid projectId, String authenticationToken = null)
        {
            var entityId = repositoryId;
            var entity = new ProjectSetItemAttributeTemplate { Name = name, DataType = dataType, FileSystemAttributeType = fileSystemAttributeType, IsValueRequired = isValueRequired, IsMultiValue = isMultiValue, PredefinedValues = predefinedValues };
            entity.PackageItemAttributeTemplatesSet = new ProjectPackageItemAttributeTemplatesSet { Id = setId, Project = new Project { Id = projectId } };
            return Create(entityId, entity, x => new { x.Name, x.DataType, x.FileSystemAttributeType, x.IsValueRequired, x.IsMultiValue, x.PredefinedValues, SetId = x.PackageItemAttributeTemplatesSet.Id, ProjectId = x.PackageItemAttributeTemplatesSet.Project.Id }, authenticationToken);
        }

        /// <summary>
        /// Builds the same entity as Create from renamed parameters but takes no authentication
        /// token. The repository id goes in the client's entity-id argument, followed by true.
        /// </summary>
        public ICreateRequestMessage<ProjectSetItemAttributeTemplate> CreateRequest(String repositoryId, String name, AttributeDataType dataType, FileSystemAttributeType fsaType, Boolean isRequired, Boolean isMultiValue, ICollection<PredefinedValue> predefinedValues, Guid setId, Guid projectId)
        {
            var entityId = repositoryId;
            var entity = new ProjectSetItemAttributeTemplate { Name = name, DataType = dataType, IsValueRequired = isRequired, IsMultiValue = isMultiValue, FileSystemAttributeType = fsaType, PredefinedValues = predefinedValues };
            entity.PackageItemAttributeTemplatesSet = new ProjectPackageItemAttributeTemplatesSet { Id = setId, Project = new Project { Id = projectId } };
            // This field list matches the one in Create, so both paths send the same properties;
            // keep the two in step.
            return m_client.CreateRequest(entity, x => new { x.Name, x.DataType, x.FileSystemAttributeType, x.IsValueRequired, x.IsMultiValue, x.PredefinedValues, SetId = x.PackageItemAttributeTemplatesSet.Id, ProjectId = x.PackageItemAttributeTemplatesSet.Project.Id }, entityId, true);
        }

        public override void Delete(String repositoryId, Guid id, String authenticationToken = null)
        {
            // Configure owner expression
            var entityId = id.ToString();
            // Create dummy owner entity (search filter)
            var owner = new ProjectSetItemAttributeTemplate();
            owner.PackageItemAttributeTemplatesSet = new ProjectPackageItemAttributeTemplatesSet { Id = Guid.Empty, Project = new Project { Id = Guid.Empty } };
            {
                // The SetId and ProjectId names in this anonymous selector match those in Create
                // and AddOwnerUpdateExpression, so every call describes the owner in the same
                // shape.
                m_client.Delete(entityId, owner, x => new { SetId = x.PackageItemAttributeTemplatesSet.Id, ProjectId = x.PackageItemAttributeTemplatesSet.Project.Id }, repositoryId, authenticationToken, true);
            }
        }

        public override IDeleteRequestMessage<ProjectSetItemAttributeTemplate> DeleteRequest(String repositoryId, Guid id)
        {
            // Configure owner expression
            var entityId = id.ToString();
            // Create dummy owner entity (search filter)
            var owner = new ProjectSetItemAttributeTemplate();
            owner.PackageItemAttributeTemplatesSet = new ProjectPackageItemAttributeTemplatesSet { Id = Guid.Empty, Project = new Project { Id = Guid.Empty } };
            // Same owner object and selector as Delete, but the message is returned for the caller
            // to send.
            return m_client.DeleteRequest(entityId, owner, x => new { SetId = x.PackageItemAttributeTemplatesSet.Id, ProjectId = x.PackageItemAttributeTemplatesSet.Project.Id }, repositoryId, true);
        }

        protected override void AddOwnerUpdateExpression(Guid id, IExpressionBuilder<ProjectSetItemAttributeTemplate> exprBuilder)
        {
            var owner = new ProjectSetItemAttributeTemplate { PackageItemAttributeTemplatesSet = new ProjectPackageItemAttributeTemplatesSet { Id = Guid.Empty, Project = new Project { Id = Guid.Empty } } };
            // The set class selects the whole Project, but this selector names both nested ids,
            // matching the create and delete calls.
            exprBuilder.Add(owner, x => new { SetId = x.PackageItemAttributeTemplatesSet.Id, ProjectId = x.PackageItemAttributeTemplatesSet.Project.Id });
        }
    }
}

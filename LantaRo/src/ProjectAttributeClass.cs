/*
 * Creates and deletes project attribute records in a repository, either sending each call at once
 * or building a request message that can be sent later together with others. Each create builds a
 * ProjectAttribute that points to its project only by id, and a selector names Project, Name,
 * DataType and Value as the properties to send. Deletes pass the record id as text, together with
 * a Project that has an empty id and a Project.Id selector, to the client.
 */
using System;
using System.Linq.Expressions;
using WSGSharp;

namespace LantaRo
{
    public class ProjectAttributeClass : OwnedClass<ProjectAttribute>
    {
        public ProjectAttributeClass(Client client, string className)
            : base(client, className)
        {
        }

        public ProjectAttribute Create(string repositoryId, string name, BRIRIBEX.Model.Enum.AttributeDataType dataType, string value, Guid projectId, string authenticationToken = null)
        {
            // The anonymous-type selector limits what is written to these four properties; any
            // other members of the new attribute are not sent.
            return Create(repositoryId, new ProjectAttribute { Project = new Project() { Id = projectId }, Name = name, DataType = dataType, Value = value }, x => new { x.Project, x.Name, x.DataType, x.Value }, authenticationToken);
        }

        public ICreateRequestMessage<ProjectAttribute> CreateRequest(string repositoryId, string name, BRIRIBEX.Model.Enum.AttributeDataType dataType, string value, Guid projectId)
        {
            return m_client.CreateRequest(new ProjectAttribute { Project = new Project() { Id = projectId }, Name = name, DataType = dataType, Value = value }, x => new { x.Project, x.Name, x.DataType, x.Value }, repositoryId, ignoreNullValues: true);
        }

        public ProjectAttribute Create<T>(string repositoryId, string name, T value, Guid projectId, string authenticationToken = null)
        {
            ProjectAttribute attribute = new ProjectAttribute { Project = new Project() { Id = projectId }, Name = name };
            // This overload takes no data type, so DataType is sent with whatever value it holds
            // after SetValue has handled the typed argument.
            attribute.SetValue(value);
            return Create(repositoryId, attribute, x => new { x.Project, x.Name, x.DataType, x.Value }, authenticationToken);
        }

        public override void Delete(string repositoryId, Guid id, string authenticationToken = null)
        {
            m_client.Delete<ProjectAttribute, Guid>(id.ToString(), new ProjectAttribute { Project = new Project { Id = Guid.Empty } }, x => x.Project.Id, repositoryId, authenticationToken, true);
        }

        /// <summary>
        /// Builds the same delete as Delete without sending it, leaving out null values, so it can
        /// be batched with other requests.
        /// </summary>
        public override IDeleteRequestMessage<ProjectAttribute> DeleteRequest(string repositoryId, Guid id)
        {
            return m_client.DeleteRequest(id.ToString(), new ProjectAttribute { Project = new Project { Id = Guid.Empty } }, x => x.Project.Id, repositoryId, ignoreNullValues: true);
        }

        protected override void AddOwnerUpdateExpression(Guid id, IExpressionBuilder<ProjectAttribute> exprBuilder)
        {
            ProjectAttribute attribute = new ProjectAttribute { Project = new Project { Id = Guid.Empty } };
            // Adds the Project relation to the owner update, reading it from an attribute whose
            // Project has an empty id.
            exprBuilder.Add<Project>(attribute, x => x.Project);
        }
    }
}

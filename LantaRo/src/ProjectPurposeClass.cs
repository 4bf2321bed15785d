/*
 * Creates project purposes, either sending each at once or building a request that can join a
 * batch. Both public Create overloads go through one private generic Create, and they differ only
 * in which properties the selector names. That choice decides whether the acknowledge and response
 * flags are written at all.
 */
using System.Linq.Expressions;
using WSGSharp;

namespace LantaRo
{
    public class ProjectPurposeClass : Class<ProjectPurpose>
    {
        public ProjectPurposeClass(Client client, string className)
            : base(client, className)
        {
        }

        public ProjectPurpose Create(string repositoryId, string name, System.Guid project, string authenticationToken = null)
        {
            // These false values are set on the built object, but the selector passed below names
            // only Name and Project, so neither flag is sent.
            var isAcknowledgeRequired = false;
            var isResponseRequired = false;
            return Create(repositoryId, name, project, isAcknowledgeRequired, isResponseRequired, x => new { x.Name, x.Project }, authenticationToken);
        }

        public ProjectPurpose Create(string repositoryId, string name, System.Guid project, bool isAcknowledgeRequired, bool isResponseRequired, string authenticationToken = null)
        {
            return Create(repositoryId, name, project, isAcknowledgeRequired, isResponseRequired, x => new { x.Name, x.Project, x.IsAcknowledgeRequired, x.IsResponseRequired }, authenticationToken);
        }

        /// <summary>
        /// The expr selector decides which properties of the built purpose are sent; TExpr is the
        /// anonymous type it returns.
        /// </summary>
        private ProjectPurpose Create<TExpr>(string repositoryId, string name, System.Guid project, bool isAcknowledgeRequired, bool isResponseRequired, Expression<System.Func<ProjectPurpose, TExpr>> expr, string authenticationToken = null)
        {
            return Create(repositoryId, new ProjectPurpose { Name = name, Project = new Project { Id = project }, IsAcknowledgeRequired = isAcknowledgeRequired, IsResponseRequired = isResponseRequired }, expr, authenticationToken);
        }

        /// <summary>
        /// Always sends both flags, leaves out null values, and can join a batch.
        /// </summary>
        public ICreateRequestMessage<ProjectPurpose> CreateRequest(string repositoryId, string name, System.Guid project, bool isAcknowledgeRequired, bool isResponseRequired)
        {
            return m_client.CreateRequest(new ProjectPurpose { Name = name, Project = new Project { Id = project }, IsAcknowledgeRequired = isAcknowledgeRequired, IsResponseRequired = isResponseRequired }, x => new { x.Name, x.Project, x.IsAcknowledgeRequired, x.IsResponseRequired }, repositoryId, ignoreNullValues: true);
        }
    }
}

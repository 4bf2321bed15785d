/*
 * Gives access to projects through the create-get-update base class; this class's own create is
 * blocked, and listing runs over the fixed "OrganizationWide" repository.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Linq.Expressions;
using WSGSharp;

namespace LantaRo
{
    public class ProjectClass : CreateGetUpdateClass<Project>
    {
        public ProjectClass(Client client, string className)
            : base(client, className)
        {
        }

        [Obsolete("Projects creation should be done through LantaRo.Operations.GetOrCreateProjectByBcKey. Only for testing purposes.")]
        internal Project Create(string repositoryId, string name, string uri, string code, string authenticationToken = null)
        {
            // Always throws, so no project is ever created through this method.
            throw new NotSupportedException();
        }

        public IEnumerable<Project> GetAllOwned<TExpr>(Expression<Func<Project, TExpr>> propertyAccessExpression, Expression<Func<Project, bool>> predicate, Expression<Func<IEnumerable<Project>, IOrderedEnumerable<Project>>> orderbyExpression, uint skipCount = 0, uint topCount = 0, string authenticationToken = null)
        {
            // Passes the selector, filter, ordering and paging through unchanged and fixes only
            // the repository id; skip and top default to zero.
            return GetAll("OrganizationWide", propertyAccessExpression, predicate, orderbyExpression, skipCount, topCount, authenticationToken);
        }
    }
}

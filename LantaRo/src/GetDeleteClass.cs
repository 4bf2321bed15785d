/*
 * Base class for read-and-delete wrappers over entities of type T that offers no way to create
 * them. The constructor registers T with the shared client under a class name, and every method
 * then forwards to that client with a repository id. GetAll overloads fill any mix of projection,
 * filter and ordering, and pass paging values through unchanged. The Get and GetRequest overloads
 * find one item either by a Guid, passed on as a string, or by a predicate. Methods ending in
 * Request return message objects and take no authentication token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using WSGSharp;
namespace LantaRo
{
    public abstract class GetDeleteClass<T> where T : BtsEntity
    {
        /// <summary>
        /// Written only in the constructor and shared by every method below.
        /// </summary>
        protected readonly Client m_client;

        protected GetDeleteClass(Client client, string className)
        {
            m_client = client;
            // T is registered before the object can be used, so all later calls rely on this
            // mapping.
            client.RegisterType(typeof(T), className);
        }

        public IEnumerable<T> GetAll(string repositoryId, Expression<Func<T, bool>> predicate, uint skipCount = 0, uint topCount = 0,
            string authenticationToken = null)
        {
            // Filter only; skipCount and topCount default to 0 and go to the client as given.
            return m_client.GetAll(predicate, repositoryId, skipCount, topCount, authenticationToken);
        }

        public IEnumerable<T> GetAll(string repositoryId, Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression,
            uint skipCount = 0, uint topCount = 0, string authenticationToken = null)
        {
            // Only ordering is applied; orderbyExpression maps the sequence to its ordered form.
            return m_client.GetAll(orderbyExpression, repositoryId, skipCount, topCount, authenticationToken);
        }

        public IEnumerable<T> GetAll<TExpr>(string repositoryId, Expression<Func<T, TExpr>> propertyAccessExpression,
            uint skipCount = 0, uint topCount = 0, string authenticationToken = null)
        {
            // Only a projection of the fetched properties is given.
            return m_client.GetAll(propertyAccessExpression, repositoryId, skipCount, topCount, authenticationToken);
        }

        public IEnumerable<T> GetAll<TExpr>(string repositoryId, Expression<Func<T, TExpr>> propertyAccessExpression, Expression<Func<T, bool>> predicate,
            uint skipCount = 0, uint topCount = 0, string authenticationToken = null)
        {
            // Projection and filter together.
            return m_client.GetAll(propertyAccessExpression, predicate, repositoryId, skipCount, topCount, authenticationToken);
        }

        public IEnumerable<T> GetAll<TExpr>(string repositoryId, Expression<Func<T, TExpr>> propertyAccessExpression,
            Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression,
            uint skipCount = 0, uint topCount = 0, string authenticationToken = null)
        {
            // Projection and ordering, without a filter.
            return m_client.GetAll(propertyAccessExpression, orderbyExpression, repositoryId, skipCount, topCount, authenticationToken);
        }

        public IEnumerable<T> GetAll(string repositoryId, Expression<Func<T, bool>> predicate, Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression,
            uint skipCount = 0, uint topCount = 0, string authenticationToken = null)
        {
            // Filter and ordering, without a projection.
            return m_client.GetAll(predicate, orderbyExpression, repositoryId, skipCount, topCount, authenticationToken);
        }

        public IEnumerable<T> GetAll<TExpr>(string repositoryId, Expression<Func<T, TExpr>> propertyAccessExpression,
            Expression<Func<T, bool>> predicate, Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression,
            uint skipCount = 0, uint topCount = 0, string authenticationToken = null)
        {
            // All three shaping expressions at once; the shorter overloads cover the subsets.
            return m_client.GetAll(propertyAccessExpression, predicate, orderbyExpression, repositoryId, skipCount, topCount, authenticationToken);
        }

        public IGetAllRequestMessage<T> GetAllRequest<TExpr>(string repositoryId, Expression<Func<T, TExpr>> propertyAccessExpression, uint skipCount = 0, uint topCount = 0)
        {
            // Filter and ordering are both null, so the message carries projection and paging
            // only.
            return m_client.GetAllRequest(propertyAccessExpression, null, null, repositoryId, skipCount, topCount);
        }

        public IGetAllRequestMessage<T> GetAllRequest<TExpr>(string repositoryId, Expression<Func<T, TExpr>> propertyAccessExpression,
            Expression<Func<T, bool>> predicate, uint skipCount = 0, uint topCount = 0)
        {
            // The ordering slot is left null.
            return m_client.GetAllRequest(propertyAccessExpression, predicate, null, repositoryId, skipCount, topCount);
        }

        public IGetAllRequestMessage<T> GetAllRequest<TExpr>(string repositoryId, Expression<Func<T, TExpr>> propertyAccessExpression,
            Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression,
            uint skipCount = 0, uint topCount = 0)
        {
            // The null filter is cast to Expression<Func<T, bool>> to give it a type; ordering is
            // kept.
            return m_client.GetAllRequest(propertyAccessExpression, (Expression<Func<T, bool>>)null, orderbyExpression, repositoryId, skipCount, topCount);
        }

        public IGetAllRequestMessage<T> GetAllRequest<TExpr>(string repositoryId, Expression<Func<T, TExpr>> propertyAccessExpression,
            Expression<Func<T, bool>> predicate, Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression, uint skipCount = 0, uint topCount = 0)
        {
            // Builds the fullest request, with projection, filter and ordering.
            return m_client.GetAllRequest(propertyAccessExpression, predicate, orderbyExpression, repositoryId, skipCount, topCount);
        }

        public IGetAllRequestMessage<T> GetAllRequest(string repositoryId, Expression<Func<T, bool>> predicate,
            uint skipCount = 0, uint topCount = 0)
        {
            // The second argument is the missing ordering; T is named explicitly because the null
            // supplies no type.
            return m_client.GetAllRequest<T>(predicate, null, repositoryId, skipCount, topCount);
        }

        public IGetAllRequestMessage<T> GetAllRequest(string repositoryId, Expression<Func<T, bool>> predicate,
            Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression,
            uint skipCount = 0, uint topCount = 0)
        {
            // A request that filters and sorts without a projection.
            return m_client.GetAllRequest(predicate, orderbyExpression, repositoryId, skipCount, topCount);
        }

        public T Get(string repositoryId, Guid id, string authenticationToken = null)
        {
            // Both type arguments are stated because the null projection gives none to infer.
            return m_client.Get<T, T>(id.ToString(), null, repositoryId, authenticationToken);
        }

        public T Get<TExpr>(string repositoryId, Guid id, Expression<Func<T, TExpr>> propertyAccessExpression, string authenticationToken = null)
        {
            // Looks up by the string form of the Guid and fetches only the projected properties.
            return m_client.Get(id.ToString(), propertyAccessExpression, repositoryId, authenticationToken);
        }

        public T Get(string repositoryId, Expression<Func<T, bool>> predicate, string authenticationToken = null)
        {
            // Returns one item chosen by predicate.
            return m_client.Get(predicate, repositoryId, authenticationToken);
        }

        public T Get<TExpr>(string repositoryId, Expression<Func<T, TExpr>> propertyAccessExpression, Expression<Func<T, bool>> predicate, string authenticationToken = null)
        {
            // Projection together with a predicate lookup.
            return m_client.Get(propertyAccessExpression, predicate, repositoryId, authenticationToken);
        }

        public ISingleItemRequestMessage<T> GetRequest<TExpr>(string repositoryId, Guid id, Expression<Func<T, TExpr>> propertyAccessExpression)
        {
            // A single-item message keyed by the id string.
            return m_client.GetRequest(id.ToString(), propertyAccessExpression, repositoryId);
        }

        public ISingleItemRequestMessage<T> GetRequest(string repositoryId, Guid id)
        {
            // A typed null stands in for the projection, which lets the generic call resolve.
            return m_client.GetRequest(id.ToString(), (Expression<Func<T, T>>)null, repositoryId);
        }

        public ISingleItemRequestMessage<T> GetRequest(string repositoryId, Expression<Func<T, bool>> predicate)
        {
            return m_client.GetRequest(predicate, repositoryId);
        }

        public ISingleItemRequestMessage<T> GetRequest<TExpr>(string repositoryId, Expression<Func<T, TExpr>> propertyAccessExpression)
        {
            // The predicate slot gets a typed null, so the message keeps only the projection.
            return m_client.GetRequest(propertyAccessExpression, (Expression<Func<T, bool>>)null, repositoryId);
        }

        public ISingleItemRequestMessage<T> GetRequest<TExpr>(string repositoryId, Expression<Func<T, TExpr>> propertyAccessExpression, Expression<Func<T, bool>> predicate)
        {
            return m_client.GetRequest(propertyAccessExpression, predicate, repositoryId);
        }

        public void Delete(string repositoryId, Guid id, string authenticationToken = null)
        {
            // Deletes right away by the id string.
            m_client.Delete<T>(id.ToString(), repositoryId, authenticationToken);
        }

        public IDeleteRequestMessage<T> DeleteRequest(string repositoryId, Guid id)
        {
            // Builds a delete message for the same id without sending it.
            return m_client.DeleteRequest<T>(id.ToString(), repositoryId);
        }
    }
}

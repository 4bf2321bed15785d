/*
 * Base class for entity wrappers that can create, read and delete items of type T through one
 * shared client. The constructor registers T under a class name first, and every later call goes
 * through that client with a repository id. Create and CreateRequest are protected, so only
 * subclasses can build new items; the Get, GetAll and Delete families are public. Each read or
 * delete by id turns the Guid into its string form first. Overloads differ only in which
 * projection, filter and ordering expressions they fill, and absent ones are passed as null. Each
 * "Request" method returns a message object and takes no authentication token, unlike the direct
 * forms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using WSGSharp;
namespace LantaRo
{
    public abstract class CreateGetDeleteClass<T> where T : BtsEntity
    {
        /// <summary>
        /// Assigned only in the constructor; every overload below reads it, so the registration
        /// made there applies to all of them.
        /// </summary>
        protected readonly Client m_client;

        protected CreateGetDeleteClass(Client client, string className)
        {
            m_client = client;
            // This runs before any query or create call can happen, which keeps T registered for
            // the life of the object.
            client.RegisterType(typeof(T), className);
        }

        protected T Create<TIn>(string repositoryId, T input, Expression<Func<T, TIn>> propertyAccessExpression, string authenticationToken = null)
        {
            // The type arguments are spelled out as T, TIn and T, so the result type is the full
            // entity returned by the identity selector.
            return m_client.Create<T, TIn, T>(input, propertyAccessExpression, x => x, repositoryId, authenticationToken, ignoreNullValues: true);
        }

        protected T Create(string repositoryId, IExpressionBuilder<T> treeBuilder, string authenticationToken = null)
        {
            // Builds the item from an expression builder instead of an entity plus property
            // selector; the reply is again the whole entity via x => x.
            return m_client.Create<T, T>(treeBuilder, x => x, repositoryId, authenticationToken, ignoreNullValues: true);
        }

        protected T Create<TIn, TOut>(string repositoryId, T input, Expression<Func<T, TIn>> inExpression, Expression<Func<T, TOut>> outExpression, string authenticationToken = null)
        {
            return m_client.Create(input, inExpression, outExpression, repositoryId, authenticationToken, ignoreNullValues: true);
        }

        protected T Create<TOut>(string repositoryId, IExpressionBuilder<T> treeBuilder, Expression<Func<T, TOut>> outExpression, string authenticationToken = null)
        {
            // The output expression picks which properties of the created item come back, while
            // the returned object is still typed as T.
            return m_client.Create(treeBuilder, outExpression, repositoryId, authenticationToken, ignoreNullValues: true);
        }

        protected ICreateRequestMessage<T> CreateRequest(string repositoryId, IExpressionBuilder<T> treeBuilder)
        {
            // Produces a create message instead of sending one, with null values ignored.
            return m_client.CreateRequest(treeBuilder, repositoryId, ignoreNullValues: true);
        }

        protected ICreateRequestMessage<T> CreateRequest<TIn>(string repositoryId, T input, Expression<Func<T, TIn>> inExpression)
        {
            // Like the direct Create, only the properties chosen by inExpression are taken from
            // input.
            return m_client.CreateRequest(input, inExpression, repositoryId, ignoreNullValues: true);
        }

        /// <summary>
        /// Unlike the other create forms, the caller may switch ignoreNullValues off here; left
        /// alone it stays true.
        /// </summary>
        protected ICreateRequestMessage<T> CreateRequest<TIn, TOut>(string repositoryId, T input, Expression<Func<T, TIn>> inExpression, Expression<Func<T, TOut>> outExpression, bool ignoreNullValues = true)
        {
            return m_client.CreateRequest(input, inExpression, outExpression, repositoryId, ignoreNullValues);
        }

        /// <summary>
        /// Filter only: predicate, paging values and token go straight to the client, and the
        /// default skip and top values of 0 are passed through unchanged.
        /// </summary>
        public IEnumerable<T> GetAll(string repositoryId, Expression<Func<T, bool>> predicate, uint skipCount = 0, uint topCount = 0, string authenticationToken = null)
        {
            return m_client.GetAll(predicate, repositoryId, skipCount, topCount, authenticationToken);
        }

        /// <summary>
        /// Ordering only, with no filter; orderbyExpression takes the whole sequence and returns it
        /// ordered.
        /// </summary>
        public IEnumerable<T> GetAll(string repositoryId, Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression,
            uint skipCount = 0, uint topCount = 0, string authenticationToken = null)
        {
            return m_client.GetAll(orderbyExpression, repositoryId, skipCount, topCount, authenticationToken);
        }

        /// <summary>
        /// Projection only: propertyAccessExpression chooses which properties of each item are
        /// fetched.
        /// </summary>
        public IEnumerable<T> GetAll<TExpr>(string repositoryId, Expression<Func<T, TExpr>> propertyAccessExpression,
            uint skipCount = 0, uint topCount = 0, string authenticationToken = null)
        {
            return m_client.GetAll(propertyAccessExpression, repositoryId, skipCount, topCount, authenticationToken);
        }

        /// <summary>
        /// Projection plus filter; the two expressions are passed in the same order as the
        /// parameters.
        /// </summary>
        public IEnumerable<T> GetAll<TExpr>(string repositoryId, Expression<Func<T, TExpr>> propertyAccessExpression,
            Expression<Func<T, bool>> predicate, uint skipCount = 0, uint topCount = 0, string authenticationToken = null)
        {
            return m_client.GetAll(propertyAccessExpression, predicate, repositoryId, skipCount, topCount, authenticationToken);
        }

        /// <summary>
        /// Projection plus ordering, with no filter.
        /// </summary>
        public IEnumerable<T> GetAll<TExpr>(string repositoryId, Expression<Func<T, TExpr>> propertyAccessExpression,
            Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression,
            uint skipCount = 0, uint topCount = 0, string authenticationToken = null)
        {
            return m_client.GetAll(propertyAccessExpression, orderbyExpression, repositoryId, skipCount, topCount, authenticationToken);
        }

        /// <summary>
        /// Filter plus ordering, with no projection.
        /// </summary>
        public IEnumerable<T> GetAll(string repositoryId, Expression<Func<T, bool>> predicate,
            Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression,
            uint skipCount = 0, uint topCount = 0, string authenticationToken = null)
        {
            return m_client.GetAll(predicate, orderbyExpression, repositoryId, skipCount, topCount, authenticationToken);
        }

        /// <summary>
        /// The full form that takes projection, filter and ordering together; the other GetAll
        /// overloads pass a subset of these.
        /// </summary>
        public IEnumerable<T> GetAll<TExpr>(string repositoryId, Expression<Func<T, TExpr>> propertyAccessExpression,
            Expression<Func<T, bool>> predicate,
            Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression,
            uint skipCount = 0, uint topCount = 0, string authenticationToken = null)
        {
            return m_client.GetAll(propertyAccessExpression, predicate, orderbyExpression, repositoryId, skipCount, topCount, authenticationToken);
        }

        public IGetAllRequestMessage<T> GetAllRequest<TExpr>(string repositoryId, Expression<Func<T, TExpr>> propertyAccessExpression,
            uint skipCount = 0, uint topCount = 0)
        {
            // Both the filter and the ordering slots are null, so only the projection and paging
            // shape the request.
            return m_client.GetAllRequest(propertyAccessExpression, null, null, repositoryId, skipCount, topCount);
        }

        public IGetAllRequestMessage<T> GetAllRequest<TExpr>(string repositoryId, Expression<Func<T, TExpr>> propertyAccessExpression,
            Expression<Func<T, bool>> predicate, uint skipCount = 0, uint topCount = 0)
        {
            // The ordering slot is passed as null.
            return m_client.GetAllRequest(propertyAccessExpression, predicate, null, repositoryId, skipCount, topCount);
        }

        public IGetAllRequestMessage<T> GetAllRequest<TExpr>(string repositoryId, Expression<Func<T, TExpr>> propertyAccessExpression,
            Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression,
            uint skipCount = 0, uint topCount = 0)
        {
            // The filter slot is null here while the ordering is kept.
            return m_client.GetAllRequest(propertyAccessExpression, null, orderbyExpression, repositoryId, skipCount, topCount);
        }

        public IGetAllRequestMessage<T> GetAllRequest<TExpr>(string repositoryId, Expression<Func<T, TExpr>> propertyAccessExpression,
            Expression<Func<T, bool>> predicate,
            Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression,
            uint skipCount = 0, uint topCount = 0)
        {
            return m_client.GetAllRequest(propertyAccessExpression, predicate, orderbyExpression, repositoryId, skipCount, topCount);
        }

        public IGetAllRequestMessage<T> GetAllRequest(string repositoryId, Expression<Func<T, bool>> predicate,
            uint skipCount = 0, uint topCount = 0)
        {
            // The null stands for the ordering, so this request filters without sorting; T is
            // given explicitly because a bare null gives the compiler nothing to infer from.
            return m_client.GetAllRequest<T>(predicate, null, repositoryId, skipCount, topCount);
        }

        public IGetAllRequestMessage<T> GetAllRequest(string repositoryId, Expression<Func<T, bool>> predicate,
            Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression,
            uint skipCount = 0, uint topCount = 0)
        {
            return m_client.GetAllRequest(predicate, orderbyExpression, repositoryId, skipCount, topCount);
        }

        public T Get(string repositoryId, Guid id, string authenticationToken = null)
        {
            // A bare null cannot fix a generic type, so both type arguments are written out; null
            // as the projection here asks for no property selection.
            return m_client.Get<T, T>(id.ToString(), null, repositoryId, authenticationToken);
        }

        public T Get<TExpr>(string repositoryId, Guid id, Expression<Func<T, TExpr>> propertyAccessExpression, string authenticationToken = null)
        {
            // The Guid is turned into its string form before lookup, just as in every other
            // id-based call in this class.
            return m_client.Get(id.ToString(), propertyAccessExpression, repositoryId, authenticationToken);
        }

        public T Get(string repositoryId, Expression<Func<T, bool>> predicate, string authenticationToken = null)
        {
            // Finds one item by predicate instead of by id.
            return m_client.Get(predicate, repositoryId, authenticationToken);
        }

        public T Get<TExpr>(string repositoryId, Expression<Func<T, TExpr>> propertyAccessExpression, Expression<Func<T, bool>> predicate, string authenticationToken = null)
        {
            // Combines a projection with a predicate when no id is known.
            return m_client.Get(propertyAccessExpression, predicate, repositoryId, authenticationToken);
        }

        public ISingleItemRequestMessage<T> GetRequest<TExpr>(string repositoryId, Guid id, Expression<Func<T, TExpr>> propertyAccessExpression)
        {
            return m_client.GetRequest(id.ToString(), propertyAccessExpression, repositoryId);
        }

        public ISingleItemRequestMessage<T> GetRequest(string repositoryId, Guid id)
        {
            // The null is cast to Expression<Func<T, T>> so the compiler can settle the
            // projection's generic type.
            return m_client.GetRequest(id.ToString(), (Expression<Func<T, T>>)null, repositoryId);
        }

        public ISingleItemRequestMessage<T> GetRequest(string repositoryId, Expression<Func<T, bool>> predicate)
        {
            // Builds a single-item message found by predicate.
            return m_client.GetRequest(predicate, repositoryId);
        }

        public ISingleItemRequestMessage<T> GetRequest<TExpr>(string repositoryId, Expression<Func<T, TExpr>> propertyAccessExpression)
        {
            // The typed null fills the predicate slot, leaving only the projection.
            return m_client.GetRequest(propertyAccessExpression, (Expression<Func<T, bool>>)null, repositoryId);
        }

        public ISingleItemRequestMessage<T> GetRequest<TExpr>(string repositoryId, Expression<Func<T, TExpr>> propertyAccessExpression, Expression<Func<T, bool>> predicate)
        {
            // Same as above, but with a real predicate.
            return m_client.GetRequest(propertyAccessExpression, predicate, repositoryId);
        }

        public void Delete(string repositoryId, Guid id, string authenticationToken = null)
        {
            // Removal goes by the id's string form; the client is called with T explicitly, since
            // no argument carries the type.
            m_client.Delete<T>(id.ToString(), repositoryId, authenticationToken);
        }

        public IDeleteRequestMessage<T> DeleteRequest(string repositoryId, Guid id)
        {
            // Returns a delete message for later sending instead of deleting now.
            return m_client.DeleteRequest<T>(id.ToString(), repositoryId);
        }
    }
}

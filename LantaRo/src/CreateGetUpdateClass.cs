/*
 * Wraps a WSGSharp Client for create, read and update operations on one entity type T within a
 * named repository. The constructor stores the client and registers T with it under a class name.
 * Every other method forwards in a single call to that client, turning Guid ids into strings and
 * passing typed nulls for unused expression slots. Immediate operations take an optional
 * authentication token and return entities or nothing, while the *Request methods return request
 * message objects and take no token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using WSGSharp;

namespace LantaRo
{
    /// <summary>
    /// T must derive from BtsEntity. Derived classes pass in the client and the class name, and
    /// they choose which protected create methods to expose.
    /// </summary>
    public abstract class CreateGetUpdateClass<T> where T : BtsEntity
    {
        /// <summary>
        /// This one client is held by every method. Being readonly, it is assigned only in the
        /// constructor, though derived classes can still read it.
        /// </summary>
        protected readonly Client m_client;
        /// <summary>
        /// className goes only to the client's type registration and is not kept on this instance.
        /// </summary>
        protected CreateGetUpdateClass(Client client, string className)
        {
            m_client = client;
            // The registration happens during construction, so it comes before any operation on
            // this instance. Another wrapper for the same T calls RegisterType again with its own
            // name.
            client.RegisterType(typeof(T), className);
        }

        #region CREATE
        protected T Create<TIn>(string repositoryId, T input, Expression<Func<T, TIn>> propertyAccessExpression,
            string authenticationToken = null)
        {
            // x => x becomes an identity output selector, so only the input side is chosen by the
            // caller.
            return m_client.Create(input, propertyAccessExpression, x => x,
                repositoryId, authenticationToken);
        }

        /// <summary>
        /// This overload builds the entity from an expression builder instead of an input object.
        /// </summary>
        protected T Create(string repositoryId, IExpressionBuilder<T> treeBuilder,
            string authenticationToken = null)
        {
            // The explicit <T, T> supplies the types that the untyped lambda x => x cannot provide
            // on its own.
            return m_client.Create<T, T>(treeBuilder, x => x, repositoryId, authenticationToken);
        }

        protected T Create<TIn, TOut>(string repositoryId, T input, Expression<Func<T, TIn>> inExpression,
            Expression<Func<T, TOut>> outExpression, string authenticationToken = null)
        {
            // Both the input and output expressions come from the caller, and the result is typed
            // T whatever TOut is.
            return m_client.Create(input, inExpression, outExpression, repositoryId, authenticationToken);
        }


        protected T Create<TOut>(string repositoryId, IExpressionBuilder<T> treeBuilder,
            Expression<Func<T, TOut>> outExpression, string authenticationToken = null)
        {
            // This is the expression builder variant with a caller-chosen output selector. TOut is
            // inferred from it.
            return m_client.Create(treeBuilder, outExpression, repositoryId, authenticationToken);
        }


        /// <summary>
        /// The create request methods produce an ICreateRequestMessage&lt;T&gt; and take no
        /// authentication token.
        /// </summary>
        protected ICreateRequestMessage<T> CreateRequest(string repositoryId, IExpressionBuilder<T> treeBuilder)
        {
            return m_client.CreateRequest(treeBuilder, repositoryId);
        }

        protected ICreateRequestMessage<T> CreateRequest<TIn>(string repositoryId, T input,
            Expression<Func<T, TIn>> inExpression)
        {
            // This one is built from an input object and a property selection, with no output
            // selector.
            return m_client.CreateRequest(input, inExpression, repositoryId);
        }

        protected ICreateRequestMessage<T> CreateRequest<TIn, TOut>(string repositoryId, T input,
            Expression<Func<T, TIn>> inExpression, Expression<Func<T, TOut>> outExpression, bool ignoreNullValues = true)
        {
            // Only this overload forwards ignoreNullValues, which defaults to true.
            return m_client.CreateRequest(input, inExpression, outExpression, repositoryId, ignoreNullValues);
        }

        #endregion

        #region GET_ALL

        /// <summary>
        ///     Gets all entities matching the predicate expression.
        /// </summary>
        /// <param name="repositoryId"></param>
        /// <param name="predicate"></param>
        /// <param name="skipCount"></param>
        /// <param name="topCount"></param>
        /// <param name="authenticationToken"></param>
        /// <returns></returns>
        public IEnumerable<T> GetAll(string repositoryId, Expression<Func<T, bool>> predicate,
            uint skipCount = 0, uint topCount = 0, string authenticationToken = null)
        {
            // skipCount and topCount are uint, so they cannot go below zero. They are forwarded
            // unchanged by name.
            return m_client.GetAll(predicate, repositoryId: repositoryId,
                skipCount: skipCount, topCount: topCount, authenticationToken: authenticationToken);
        }

        public IEnumerable<T> GetAll(string repositoryId, Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression,
            uint skipCount = 0, uint topCount = 0, string authenticationToken = null)
        {
            // The ordering lambda maps the whole sequence to an ordered one, for example items =>
            // items.OrderBy(selector), and it is passed as an expression tree.
            return m_client.GetAll(orderbyExpression, repositoryId: repositoryId,
                skipCount: skipCount, topCount: topCount, authenticationToken: authenticationToken);
        }

        public IEnumerable<T> GetAll<TExpr>(string repositoryId,
            Expression<Func<T, TExpr>> propertyAccessExpression,
            uint skipCount = 0, uint topCount = 0, string authenticationToken = null)
        {
            // TExpr is inferred from the selector. For example, x => new { x.A } makes it an
            // anonymous type.
            return m_client.GetAll(propertyAccessExpression, repositoryId: repositoryId, skipCount: skipCount,
                topCount: topCount, authenticationToken: authenticationToken);
        }

        public IEnumerable<T> GetAll<TExpr>(string repositoryId,
            Expression<Func<T, TExpr>> propertyAccessExpression, Expression<Func<T, bool>> predicate,
            uint skipCount = 0, uint topCount = 0, string authenticationToken = null)
        {
            // This combines a property selection and a filter, with no ordering.
            return m_client.GetAll(propertyAccessExpression, predicate, repositoryId: repositoryId, skipCount: skipCount,
                topCount: topCount, authenticationToken: authenticationToken);
        }

        public IEnumerable<T> GetAll<TExpr>(string repositoryId, Expression<Func<T, TExpr>> propertyAccessExpression,
             Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression,
            uint skipCount = 0, uint topCount = 0, string authenticationToken = null)
        {
            // This combines a property selection and an ordering, with no filter.
            return m_client.GetAll(propertyAccessExpression, orderbyExpression, repositoryId: repositoryId, skipCount: skipCount,
                topCount: topCount, authenticationToken: authenticationToken);
        }

        public IEnumerable<T> GetAll(string repositoryId, Expression<Func<T, bool>> predicate, Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression,
            uint skipCount = 0, uint topCount = 0, string authenticationToken = null)
        {
            // The trailing arguments are positional here, not named as in the nearby overloads, so
            // they must line up with the order of the client's parameters.
            return m_client.GetAll(predicate, orderbyExpression, repositoryId, skipCount, topCount, authenticationToken);
        }

        public IEnumerable<T> GetAll<TExpr>(string repositoryId,
            Expression<Func<T, TExpr>> propertyAccessExpression, Expression<Func<T, bool>> predicate, Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression,
            uint skipCount = 0, uint topCount = 0, string authenticationToken = null)
        {
            // This is the full form, with properties, filter, ordering, paging and token.
            return m_client.GetAll(propertyAccessExpression, predicate, orderbyExpression, repositoryId: repositoryId, skipCount: skipCount,
                topCount: topCount, authenticationToken: authenticationToken);
        }



        /// <summary>
        ///     Creates a GetAll request for the entities.
        /// </summary>
        /// <typeparam name="TExpr"></typeparam>
        /// <param name="repositoryId"></param>
        /// <param name="propertyAccessExpression"></param>
        /// <param name="skipCount"></param>
        /// <param name="topCount"></param>
        /// <returns></returns>
        public IGetAllRequestMessage<T> GetAllRequest<TExpr>(string repositoryId,
            Expression<Func<T, TExpr>> propertyAccessExpression,
            uint skipCount = 0, uint topCount = 0)
        {
            // The cast gives null a concrete filter type, so overload resolution can bind a single
            // client method while still inferring TExpr.
            return m_client.GetAllRequest(propertyAccessExpression, (Expression<Func<T, bool>>)null, repositoryId: repositoryId,
                skipCount: skipCount, topCount: topCount);
        }

        /// <summary>
        ///     Creates a GetAll request for the entities.
        /// </summary>
        /// <typeparam name="TExpr"></typeparam>
        /// <param name="repositoryId"></param>
        /// <param name="propertyAccessExpression"></param>
        /// <param name="predicate"></param>
        /// <param name="skipCount"></param>
        /// <param name="topCount"></param>
        /// <returns></returns>
        public IGetAllRequestMessage<T> GetAllRequest<TExpr>(string repositoryId,
            Expression<Func<T, TExpr>> propertyAccessExpression, Expression<Func<T, bool>> predicate,
            uint skipCount = 0, uint topCount = 0)
        {
            // No nulls are needed, because the caller supplies both the selection and the filter.
            return m_client.GetAllRequest(propertyAccessExpression, predicate, repositoryId: repositoryId,
                skipCount: skipCount, topCount: topCount);
        }
        /// <summary>
        ///     Creates a GetAll request for the entities.
        /// </summary>
        /// <typeparam name="TExpr"></typeparam>
        /// <param name="repositoryId"></param>
        /// <param name="propertyAccessExpression"></param>
        /// <param name="skipCount"></param>
        /// <param name="topCount"></param>
        /// <returns></returns>
        public IGetAllRequestMessage<T> GetAllRequest<TExpr>(string repositoryId,
            Expression<Func<T, TExpr>> propertyAccessExpression, Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression,
            uint skipCount = 0, uint topCount = 0)
        {
            // A typed null stands in for the filter so that the overload taking a selection, a
            // filter and an ordering is picked.
            return m_client.GetAllRequest(propertyAccessExpression, (Expression<Func<T, bool>>)null, orderbyExpression, repositoryId: repositoryId,
                skipCount: skipCount, topCount: topCount);
        }
        /// <summary>
        ///     Creates a GetAll request for the entities.
        /// </summary>
        /// <typeparam name="TExpr"></typeparam>
        /// <param name="repositoryId"></param>
        /// <param name="propertyAccessExpression"></param>
        /// <param name="predicate"></param>
        /// <param name="skipCount"></param>
        /// <param name="topCount"></param>
        /// <returns></returns>
        public IGetAllRequestMessage<T> GetAllRequest<TExpr>(string repositoryId,
            Expression<Func<T, TExpr>> propertyAccessExpression, Expression<Func<T, bool>> predicate, Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression,
            uint skipCount = 0, uint topCount = 0)
        {
            // This builds a request carrying all three expressions plus paging.
            return m_client.GetAllRequest(propertyAccessExpression, predicate, orderbyExpression, repositoryId: repositoryId,
                skipCount: skipCount, topCount: topCount);
        }


        /// <summary>
        ///     Creates a GetAll request for the entities.
        /// </summary>
        /// <param name="repositoryId"></param>
        /// <param name="predicate"></param>
        /// <param name="skipCount"></param>
        /// <param name="topCount"></param>
        /// <returns></returns>
        public IGetAllRequestMessage<T> GetAllRequest(string repositoryId,
            Expression<Func<T, bool>> predicate,
            uint skipCount = 0, uint topCount = 0)
        {
            // The typed null fills the ordering slot, leaving a filter-only request.
            return m_client.GetAllRequest(predicate, (Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>>)null, repositoryId: repositoryId,
                skipCount: skipCount, topCount: topCount);
        }
        /// <summary>
        ///     Creates a GetAll request for the entities.
        /// </summary>
        /// <param name="repositoryId"></param>
        /// <param name="predicate"></param>
        /// <param name="skipCount"></param>
        /// <param name="topCount"></param>
        /// <returns></returns>
        public IGetAllRequestMessage<T> GetAllRequest(string repositoryId,
            Expression<Func<T, bool>> predicate, Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression,
            uint skipCount = 0, uint topCount = 0)
        {
            // This builds a request with a filter and an ordering but no property selection.
            return m_client.GetAllRequest(predicate, orderbyExpression, repositoryId: repositoryId,
                skipCount: skipCount, topCount: topCount);
        }

        #endregion

        #region GET

        public T Get(string repositoryId, Guid id, string authenticationToken = null)
        {

            // Guid.ToString() with no format gives the 36-character hyphenated form. The typed
            // null of Expression<Func<T, T>> fixes the selection type to T without selecting any
            // property.
            return m_client.Get(id.ToString(), (Expression<Func<T, T>>)null, repositoryId: repositoryId,
                authenticationToken: authenticationToken);
        }

        public T Get<TExpr>(string repositoryId, Guid id, Expression<Func<T, TExpr>> propertyAccessExpression,
            string authenticationToken = null)
        {
            // This lookup is by id string plus a caller-chosen property selection.
            return m_client.Get(id.ToString(), propertyAccessExpression, repositoryId: repositoryId,
                authenticationToken: authenticationToken);
        }

        public T Get(string repositoryId, Expression<Func<T, bool>> predicate,
            string authenticationToken = null)
        {
            // The item is found by predicate alone, without an id.
            return m_client.Get(predicate, repositoryId: repositoryId, authenticationToken: authenticationToken);
        }


        /// <summary>
        ///     Gets a single T item matching the predicate along with the properties specified in the expression.
        /// </summary>
        /// <param name="repositoryId"></param>
        /// <param name="predicate"></param>
        /// <param name="propertyAccessExpression"></param>
        /// <param name="authenticationToken"></param>
        /// <returns></returns>
        public T Get<TExpr>(string repositoryId,
            Expression<Func<T, TExpr>> propertyAccessExpression, Expression<Func<T, bool>> predicate,
            string authenticationToken = null)
        {
            // The selection is passed before the filter, in the same order as this method's
            // parameters.
            return m_client.Get(propertyAccessExpression, predicate, repositoryId: repositoryId,
                authenticationToken: authenticationToken);
        }

        /// <summary>
        ///     Creates a single T item Get Request.
        /// </summary>
        /// <typeparam name="TExpr"></typeparam>
        /// <param name="repositoryId"></param>
        /// <param name="id"></param>
        /// <param name="propertyAccessExpression"></param>
        /// <returns></returns>
        public ISingleItemRequestMessage<T> GetRequest<TExpr>(string repositoryId, Guid id,
            Expression<Func<T, TExpr>> propertyAccessExpression)
        {
            // No token parameter exists on request builders, so a request built here carries none.
            return m_client.GetRequest(id.ToString(), propertyAccessExpression, repositoryId: repositoryId);
        }

        /// <summary>
        ///     Creates a single T item Get Request.
        /// </summary>
        /// <param name="repositoryId"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public ISingleItemRequestMessage<T> GetRequest(string repositoryId, Guid id)
        {
            // The same typed-null pattern as Get by id lets TExpr resolve to T.
            return m_client.GetRequest(id.ToString(), (Expression<Func<T, T>>)null, repositoryId: repositoryId);
        }

        public ISingleItemRequestMessage<T> GetRequest(string repositoryId, Expression<Func<T, bool>> predicate)
        {
            // This builds a single-item request from a filter only.
            return m_client.GetRequest(predicate, repositoryId: repositoryId);
        }

        public ISingleItemRequestMessage<T> GetRequest<TExpr>(string repositoryId, Expression<Func<T, TExpr>> propertyAccessExpression)
        {
            // The filter slot gets a typed null, so only the property selection shapes this
            // request.
            return m_client.GetRequest(propertyAccessExpression, (Expression<Func<T, bool>>)null, repositoryId: repositoryId);
        }

        public ISingleItemRequestMessage<T> GetRequest<TExpr>(string repositoryId, Expression<Func<T, TExpr>> propertyAccessExpression, Expression<Func<T, bool>> predicate)
        {
            // This builds a request from the selection and the filter, with no id.
            return m_client.GetRequest(propertyAccessExpression, predicate, repositoryId: repositoryId);
        }

        #endregion

        #region UPDATE

        public virtual void Update<TIn>(string repositoryId, Guid id, T input,
            Expression<Func<T, TIn>> propertyAccessExpression, string authenticationToken = null)
        {
            // This method is virtual, so derived classes may replace it. The id is converted to
            // its default string form before forwarding.
            m_client.Update(id.ToString(), input, propertyAccessExpression, repositoryId: repositoryId,
                authenticationToken: authenticationToken);
        }

        public virtual void Update(string repositoryId, Guid id, IExpressionBuilder<T> exprBuilder,
            string authenticationToken = null)
        {
            // This update is driven by an expression builder rather than an input object.
            m_client.Update(id.ToString(), exprBuilder, repositoryId: repositoryId,
                authenticationToken: authenticationToken);
        }


        /// <summary>
        ///     Constructs an instance of a single item Update Request.
        /// </summary>
        /// <typeparam name="TIn"></typeparam>
        /// <typeparam name="TOut"></typeparam>
        /// <param name="id"></param>
        /// <param name="input"></param>
        /// <param name="outExpression"></param>
        /// <param name="inExpression"></param>
        /// <returns></returns>
        public virtual ISingleItemRequestMessage<T> UpdateRequest<TIn, TOut>(string repositoryId, Guid id, T input,
            Expression<Func<T, TIn>> inExpression, Expression<Func<T, TOut>> outExpression)
        {
            // outExpression chooses the shape of the entity in the returned message, and
            // inExpression chooses what is sent.
            return m_client.UpdateRequest(id.ToString(), input, inExpression, outExpression, repositoryId: repositoryId);
        }

        public virtual ISingleItemRequestMessage<T> UpdateRequest<TOut>(string repositoryId, Guid id,
            IExpressionBuilder<T> exprBuilder, Expression<Func<T, TOut>> outExpression)
        {
            // This is the builder-based request with an output selector.
            return m_client.UpdateRequest(id.ToString(), exprBuilder, outExpression, repositoryId: repositoryId);
        }

        public virtual ISingleItemRequestMessage<T> UpdateRequest<TIn>(string repositoryId, Guid id, T input,
            Expression<Func<T, TIn>> inExpression)
        {
            // This builds a request from the input and the selection only, with no output
            // selector.
            return m_client.UpdateRequest(id.ToString(), input, inExpression, repositoryId: repositoryId);
        }

        public virtual ISingleItemRequestMessage<T> UpdateRequest(string repositoryId, Guid id,
            IExpressionBuilder<T> exprBuilder)
        {
            // This builds a request from the builder alone, with no output selector.
            return m_client.UpdateRequest(id.ToString(), exprBuilder, repositoryId: repositoryId);
        }

        #endregion
    }
}

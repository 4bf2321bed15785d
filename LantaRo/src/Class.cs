/*
 * Wraps a WSGSharp Client so that callers can create, read, update and delete entities of one type
 * T, each inside a named repository. The constructor stores the client and registers T with it
 * under a class name. Every other method is a one-line forward to that client. On the way, each
 * method turns Guid ids into strings and fills any expression slot it does not use with a typed
 * null. Most operations come in two forms: one runs the call at once and returns entities or
 * nothing, with an optional authentication token, and a *Request form returns a request message
 * object and takes no token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using WSGSharp;

namespace LantaRo
{
    /// <summary>
    /// T is limited to BtsEntity subclasses. A derived class supplies the client and the class
    /// name, and it decides which of the protected create operations to make public.
    /// </summary>
    public abstract class Class<T> where T : BtsEntity
    {
        /// <summary>
        /// This one client is shared by every operation. Because it is readonly, it is set once in
        /// the constructor and cannot be replaced afterwards, though derived classes can read it.
        /// </summary>
        protected readonly Client m_client;
        /// <summary>
        /// className is handed straight to the client's type registration and is not stored here.
        /// </summary>
        protected Class(Client client, string className)
        {
            m_client = client;
            // Registration sits in the constructor, so it runs before any operation on this
            // instance can be called. Building a second wrapper for the same T calls RegisterType
            // again with whatever name that wrapper passes.
            client.RegisterType(typeof(T), className);
        }

        #region CREATE
        /// <summary>
        ///     Creates an entity from the properties of the input selected by the expression.
        /// </summary>
        /// <typeparam name="TIn"></typeparam>
        /// <param name="input"></param>
        /// <param name="repositoryId"></param>
        /// <param name="propertyAccessExpression"></param>
        /// <param name="authenticationToken"></param>
        /// <returns></returns>
        protected T Create<TIn>(string repositoryId, T input, Expression<Func<T, TIn>> propertyAccessExpression,
            string authenticationToken = null)
        {
            // The identity lambda x => x is the output selector, so the caller picks only the
            // input properties. The lambda is converted to an expression tree, not a compiled
            // delegate.
            return m_client.Create(input, propertyAccessExpression, x => x,
                repositoryId, authenticationToken);
        }

        /// <summary>
        /// This overload describes the new entity with an expression builder instead of an input
        /// object and a property selector.
        /// </summary>
        protected T Create(string repositoryId, IExpressionBuilder<T> treeBuilder,
            string authenticationToken = null)
        {
            // The lambda x => x has no type of its own, so the explicit <T, T> fixes both the
            // entity type and the selector's result type.
            return m_client.Create<T, T>(treeBuilder, x => x, repositoryId, authenticationToken);
        }

        /// <summary>
        /// The caller chooses both the properties sent (inExpression) and the shape asked back
        /// (outExpression). The return type stays T whatever TOut is.
        /// </summary>
        protected T Create<TIn, TOut>(string repositoryId, T input, Expression<Func<T, TIn>> inExpression,
            Expression<Func<T, TOut>> outExpression, string authenticationToken = null)
        {
            return m_client.Create(input, inExpression, outExpression, repositoryId, authenticationToken);
        }

        /// <summary>
        /// This is the builder counterpart of the overload above. TOut is inferred from the output
        /// lambda.
        /// </summary>
        protected T Create<TOut>(string repositoryId, IExpressionBuilder<T> treeBuilder,
            Expression<Func<T, TOut>> outExpression, string authenticationToken = null)
        {
            return m_client.Create(treeBuilder, outExpression, repositoryId, authenticationToken);
        }


        /// <summary>
        /// The request variants return an ICreateRequestMessage&lt;T&gt; instead of a created
        /// entity, and they take no authentication token.
        /// </summary>
        protected ICreateRequestMessage<T> CreateRequest(string repositoryId, IExpressionBuilder<T> treeBuilder)
        {
            return m_client.CreateRequest(treeBuilder, repositoryId);
        }

        /// <summary>
        /// No output selector is passed here, so none is chosen for this request.
        /// </summary>
        protected ICreateRequestMessage<T> CreateRequest<TIn>(string repositoryId, T input,
            Expression<Func<T, TIn>> inExpression)
        {
            return m_client.CreateRequest(input, inExpression, repositoryId);
        }

        /// <summary>
        /// This is the only create overload that forwards ignoreNullValues, and it defaults to
        /// true. The other two request builders pass no such flag.
        /// </summary>
        protected ICreateRequestMessage<T> CreateRequest<TIn, TOut>(string repositoryId, T input,
            Expression<Func<T, TIn>> inExpression, Expression<Func<T, TOut>> outExpression, bool ignoreNullValues = true)
        {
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
            // skipCount and topCount are unsigned, so a negative value cannot be passed. Both are
            // forwarded unchanged, together with the optional token, and all arguments are named.
            return m_client.GetAll(predicate, repositoryId: repositoryId,
                skipCount: skipCount, topCount: topCount, authenticationToken: authenticationToken);
        }

        /// <summary>
        /// The ordering argument takes the whole sequence and returns an ordered one, for example
        /// items =&gt; items.OrderBy(selector). It is passed as an expression tree.
        /// </summary>
        public IEnumerable<T> GetAll(string repositoryId, Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression,
            uint skipCount = 0, uint topCount = 0, string authenticationToken = null)
        {
            return m_client.GetAll(orderbyExpression, repositoryId: repositoryId,
                skipCount: skipCount, topCount: topCount, authenticationToken: authenticationToken);
        }

        /// <summary>
        /// TExpr is inferred from the property access lambda. For example, x =&gt; new { x.A, x.B }
        /// makes TExpr an anonymous type.
        /// </summary>
        public IEnumerable<T> GetAll<TExpr>(string repositoryId,
            Expression<Func<T, TExpr>> propertyAccessExpression,
            uint skipCount = 0, uint topCount = 0, string authenticationToken = null)
        {
            return m_client.GetAll(propertyAccessExpression, repositoryId: repositoryId, skipCount: skipCount,
                topCount: topCount, authenticationToken: authenticationToken);
        }

        public IEnumerable<T> GetAll<TExpr>(string repositoryId,
            Expression<Func<T, TExpr>> propertyAccessExpression, Expression<Func<T, bool>> predicate,
            uint skipCount = 0, uint topCount = 0, string authenticationToken = null)
        {
            // The property selection is passed first and the filter second.
            return m_client.GetAll(propertyAccessExpression, predicate, repositoryId: repositoryId, skipCount: skipCount,
                topCount: topCount, authenticationToken: authenticationToken);
        }

        public IEnumerable<T> GetAll<TExpr>(string repositoryId, Expression<Func<T, TExpr>> propertyAccessExpression,
             Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression,
            uint skipCount = 0, uint topCount = 0, string authenticationToken = null)
        {
            // This combines a property selection with an ordering and passes no filter.
            return m_client.GetAll(propertyAccessExpression, orderbyExpression, repositoryId: repositoryId, skipCount: skipCount,
                topCount: topCount, authenticationToken: authenticationToken);
        }

        public IEnumerable<T> GetAll(string repositoryId, Expression<Func<T, bool>> predicate, Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression,
            uint skipCount = 0, uint topCount = 0, string authenticationToken = null)
        {
            // Unlike its neighbours, this call passes repositoryId, skipCount, topCount and
            // authenticationToken by position. It therefore relies on the order of the client's
            // parameters rather than their names.
            return m_client.GetAll(predicate, orderbyExpression, repositoryId, skipCount, topCount, authenticationToken);
        }

        public IEnumerable<T> GetAll<TExpr>(string repositoryId,
            Expression<Func<T, TExpr>> propertyAccessExpression, Expression<Func<T, bool>> predicate, Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression,
            uint skipCount = 0, uint topCount = 0, string authenticationToken = null)
        {
            // This overload supplies all three expressions: the properties, the filter and the
            // ordering.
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
            // The typed null cast tells the compiler which client overload to bind and still lets
            // TExpr be inferred. A bare null would give the compiler no type to resolve against.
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
            // Both expressions come from the caller, so no typed null is needed.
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
            // A typed null fills the filter slot so the four-expression client overload is chosen,
            // with only the properties and the ordering set.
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
            // The caller builds the full request: properties, filter, ordering and paging.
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
            // Here the ordering slot, not the filter, gets the typed null, which selects the
            // client overload that takes a predicate and an ordering.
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
            // Filter and ordering are both supplied, with no property selection.
            return m_client.GetAllRequest(predicate, orderbyExpression, repositoryId: repositoryId,
                skipCount: skipCount, topCount: topCount);
        }

        #endregion

        #region GET

        public T Get(string repositoryId, Guid id, string authenticationToken = null)
        {
            // id.ToString() produces the default Guid form: 32 hex digits in five hyphen-separated
            // groups, 36 characters in all. The null cast to Expression<Func<T, T>> makes the
            // property type T and asks for no particular properties.
            return m_client.Get(id.ToString(), (Expression<Func<T, T>>)null, repositoryId: repositoryId,
                authenticationToken: authenticationToken);
        }

        public T Get<TExpr>(string repositoryId, Guid id, Expression<Func<T, TExpr>> propertyAccessExpression,
            string authenticationToken = null)
        {
            // The id string and the property selection go to the client together.
            return m_client.Get(id.ToString(), propertyAccessExpression, repositoryId: repositoryId,
                authenticationToken: authenticationToken);
        }

        public T Get(string repositoryId, Expression<Func<T, bool>> predicate,
            string authenticationToken = null)
        {
            // This overload looks the item up by predicate rather than by id.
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
            // The properties come first and the filter second, matching the order of this method's
            // own parameters.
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
            // Like every other request builder here, this one takes no authentication token.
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
            // The typed null plays the same role as in Get by id: TExpr becomes T and no
            // properties are selected.
            return m_client.GetRequest(id.ToString(), (Expression<Func<T, T>>)null, repositoryId: repositoryId);
        }

        public ISingleItemRequestMessage<T> GetRequest(string repositoryId, Expression<Func<T, bool>> predicate)
        {
            // This builds a predicate-only single-item request.
            return m_client.GetRequest(predicate, repositoryId: repositoryId);
        }

        public ISingleItemRequestMessage<T> GetRequest<TExpr>(string repositoryId, Expression<Func<T, TExpr>> propertyAccessExpression)
        {
            // A typed null fills the filter slot, so the request carries only the property
            // selection and no id.
            return m_client.GetRequest(propertyAccessExpression, (Expression<Func<T, bool>>)null, repositoryId: repositoryId);
        }

        public ISingleItemRequestMessage<T> GetRequest<TExpr>(string repositoryId, Expression<Func<T, TExpr>> propertyAccessExpression, Expression<Func<T, bool>> predicate)
        {
            // This builds a request from the property selection and the filter.
            return m_client.GetRequest(propertyAccessExpression, predicate, repositoryId: repositoryId);
        }

        #endregion

        #region UPDATE

        public virtual void Update<TIn>(string repositoryId, Guid id, T input,
            Expression<Func<T, TIn>> propertyAccessExpression, string authenticationToken = null)
        {
            // This method is virtual so derived classes can override it, and it returns nothing.
            // The id is converted with the same Guid to string step as Get.
            m_client.Update(id.ToString(), input, propertyAccessExpression, repositoryId: repositoryId,
                authenticationToken: authenticationToken);
        }

        public virtual void Update(string repositoryId, Guid id, IExpressionBuilder<T> exprBuilder,
            string authenticationToken = null)
        {
            // Here the changed values come from an expression builder instead of an input object.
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
            // This overload also sets outExpression, which chooses the shape of the returned
            // message's entity. It is virtual like the other update operations.
            return m_client.UpdateRequest(id.ToString(), input, inExpression, outExpression, repositoryId: repositoryId);
        }

        public virtual ISingleItemRequestMessage<T> UpdateRequest<TOut>(string repositoryId, Guid id,
            IExpressionBuilder<T> exprBuilder, Expression<Func<T, TOut>> outExpression)
        {
            // This is the builder form with an output selector.
            return m_client.UpdateRequest(id.ToString(), exprBuilder, outExpression, repositoryId: repositoryId);
        }

        public virtual ISingleItemRequestMessage<T> UpdateRequest<TIn>(string repositoryId, Guid id, T input,
            Expression<Func<T, TIn>> inExpression)
        {
            // No output selector is passed here, so none is chosen for this request.
            return m_client.UpdateRequest(id.ToString(), input, inExpression, repositoryId: repositoryId);
        }

        public virtual ISingleItemRequestMessage<T> UpdateRequest(string repositoryId, Guid id,
            IExpressionBuilder<T> exprBuilder)
        {
            // This builds a request from the builder alone.
            return m_client.UpdateRequest(id.ToString(), exprBuilder, repositoryId: repositoryId);
        }



        #endregion
        /// <summary>
        /// Delete is not virtual, unlike Update, and it returns nothing.
        /// </summary>
        public void Delete(string repositoryId, Guid id, string authenticationToken = null)
        {
            // No argument carries T, since id and repositoryId are both strings, so the explicit
            // <T> is the only way the client learns which entity type to delete.
            m_client.Delete<T>(id.ToString(), repositoryId: repositoryId, authenticationToken: authenticationToken);
        }
        public IDeleteRequestMessage<T> DeleteRequest(string repositoryId, Guid id)
        {
            // The explicit <T> is needed here for the same reason. The call returns an
            // IDeleteRequestMessage<T> instead of deleting at once.
            return m_client.DeleteRequest<T>(id.ToString(), repositoryId: repositoryId);
        }
    }
}

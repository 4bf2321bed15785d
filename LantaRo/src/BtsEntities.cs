/*
 * Two abstract generic wrappers give typed access to a Client for one entity type T derived from
 * BtsEntity. Each constructor registers T with the client under a caller-given class name, and
 * every other member forwards straight to that client. GetUpdateClass offers reads,
 * request-message builders and updates, while GetClass offers the same reads and request builders
 * with no update members. Each forwarder moves repositoryId from the first position to after the
 * expressions, turns a Guid id into its string form, and fills any expression the caller leaves
 * out with a typed default. Members returning IGetAllRequestMessage or ISingleItemRequestMessage
 * hand back a message object instead of results and take no authentication token.
 */
using BRIRIBEX.Audit;
using System;
using System.Collections.Generic;
using System.Linq;
using WSGSharp;

namespace LantaRo
{
    /// <summary>
    /// Abstract class for registering BTS entities to Server.
    /// </summary>
    public abstract class GetUpdateClass<T> where T : BtsEntity
    {
        /// <summary>
        /// Protected so derived classes can reach the same client. Readonly and set only in the
        /// constructor, so every forwarded call from this instance goes to the client that T was
        /// registered with.
        /// </summary>
        protected readonly Client m_client;

        /// <summary>
        /// Derived classes supply className. Nothing here checks it for null or empty, so any value
        /// reaches RegisterType unchanged.
        /// </summary>
        protected GetUpdateClass(Client client, string className)
        {
            this.m_client = client;
            // Registration runs in the base constructor, so T is registered before the derived
            // constructor body runs and before any forwarding call. A second wrapper for the same
            // T on the same client calls RegisterType again with its own className.
            this.m_client.RegisterType(typeof(T), className);
        }

        /// <summary>
        /// Calls WSGSharp.GetAll.
        /// </summary>
        /// <param name="authenticationToken"> Authentication Token. If null, not used. </param>
        public IEnumerable<T> GetAll(string repositoryId, System.Linq.Expressions.Expression<Func<T, bool>> predicate, UInt32 skipCount = 0, UInt32 topCount = 0, string authenticationToken = null)
        {
            // Predicate-only query. skipCount and topCount default to 0 and pass through
            // unchanged, so what zero means is decided by the client. A generic projection
            // overload also accepts a lambda returning bool. For such a lambda TExpr is inferred
            // as bool, the two signatures become identical, and C# prefers this non-generic
            // overload, so the lambda is treated as a filter.
            return this.m_client.GetAll(predicate, repositoryId, skipCount, topCount, authenticationToken);
        }

        /// <summary>
        /// Calls WSGSharp.GetAll.
        /// </summary>
        /// <param name="authenticationToken"> Authentication Token. If null, not used. </param>
        public IEnumerable<T> GetAll(string repositoryId, System.Linq.Expressions.Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression, UInt32 skipCount = 0, UInt32 topCount = 0, string authenticationToken = null)
        {
            // Ordering-only query. The expression maps the whole sequence to an ordered one, for
            // example items => items.OrderBy(selector), and the client receives it before
            // repositoryId.
            return this.m_client.GetAll(orderbyExpression, repositoryId, skipCount, topCount, authenticationToken);
        }

        /// <summary>
        /// Calls WSGSharp.GetAll.
        /// </summary>
        /// <param name="authenticationToken"> Authentication Token. If null, not used. </param>
        public IEnumerable<T> GetAll<TExpr>(string repositoryId, System.Linq.Expressions.Expression<Func<T, TExpr>> propertyAccessExpression, UInt32 skipCount = 0, UInt32 topCount = 0, string authenticationToken = null)
        {
            // TExpr is inferred from the lambda, so x => x.SomeMember makes TExpr that member's
            // type. The result is still typed as IEnumerable<T>, not as a sequence of TExpr.
            return this.m_client.GetAll(propertyAccessExpression, repositoryId, skipCount, topCount, authenticationToken);
        }

        /// <summary>
        /// Calls WSGSharp.GetAll.
        /// </summary>
        /// <param name="authenticationToken"> Authentication Token. If null, not used. </param>
        public IEnumerable<T> GetAll<TExpr>(string repositoryId, System.Linq.Expressions.Expression<Func<T, TExpr>> propertyAccessExpression, System.Linq.Expressions.Expression<Func<T, bool>> predicate, UInt32 skipCount = 0, UInt32 topCount = 0, string authenticationToken = null)
        {
            // The client receives the projection first, then the predicate, then repositoryId and
            // the paging values.
            return this.m_client.GetAll(propertyAccessExpression, predicate, repositoryId, skipCount, topCount, authenticationToken);
        }

        /// <summary>
        /// Calls WSGSharp.GetAll.
        /// </summary>
        /// <param name="authenticationToken"> Authentication Token. If null, not used. </param>
        public IEnumerable<T> GetAll<TExpr>(string repositoryId, System.Linq.Expressions.Expression<Func<T, TExpr>> propertyAccessExpression, System.Linq.Expressions.Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression, UInt32 skipCount = 0, UInt32 topCount = 0, string authenticationToken = null)
        {
            // Projection plus ordering with no filter. Unlike the request builders, this calls a
            // two-expression client overload instead of passing a typed default for the predicate.
            return this.m_client.GetAll(propertyAccessExpression, orderbyExpression, repositoryId, skipCount, topCount, authenticationToken);
        }

        /// <summary>
        /// Calls WSGSharp.GetAll.
        /// </summary>
        /// <param name="authenticationToken"> Authentication Token. If null, not used. </param>
        public IEnumerable<T> GetAll(string repositoryId, System.Linq.Expressions.Expression<Func<T, bool>> predicate, System.Linq.Expressions.Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression, UInt32 skipCount = 0, UInt32 topCount = 0, string authenticationToken = null)
        {
            // Filter plus ordering with no projection, forwarded in the order predicate, ordering,
            // repositoryId.
            return this.m_client.GetAll(predicate, orderbyExpression, repositoryId, skipCount, topCount, authenticationToken);
        }

        /// <summary>
        /// Calls WSGSharp.GetAll.
        /// </summary>
        /// <param name="authenticationToken"> Authentication Token. If null, not used. </param>
        public IEnumerable<T> GetAll<TExpr>(string repositoryId, System.Linq.Expressions.Expression<Func<T, TExpr>> propertyAccessExpression, System.Linq.Expressions.Expression<Func<T, bool>> predicate, System.Linq.Expressions.Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression, UInt32 skipCount = 0, UInt32 topCount = 0, string authenticationToken = null)
        {
            // Passes all three expressions in the order projection, predicate, ordering.
            return this.m_client.GetAll(propertyAccessExpression, predicate, orderbyExpression, repositoryId, skipCount, topCount, authenticationToken);
        }

        /// <summary>
        /// Calls WSGSharp.GetAllRequest.
        /// </summary>
        public IGetAllRequestMessage<T> GetAllRequest<TExpr>(string repositoryId, System.Linq.Expressions.Expression<Func<T, TExpr>> propertyAccessExpression, UInt32 skipCount = 0, UInt32 topCount = 0)
        {
            // Neither a predicate nor an ordering is given, so both go in as default values. For
            // an Expression type that value is null. The explicit type in each default(...) lets
            // the compiler pick the client's three-expression overload, where a bare null would
            // have no type to match against.
            return this.m_client.GetAllRequest(propertyAccessExpression, default(System.Linq.Expressions.Expression<Func<T, bool>>), default(System.Linq.Expressions.Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>>), repositoryId, skipCount, topCount);
        }

        /// <summary>
        /// Calls WSGSharp.GetAllRequest.
        /// </summary>
        public IGetAllRequestMessage<T> GetAllRequest<TExpr>(string repositoryId, System.Linq.Expressions.Expression<Func<T, TExpr>> propertyAccessExpression, System.Linq.Expressions.Expression<Func<T, bool>> predicate, UInt32 skipCount = 0, UInt32 topCount = 0)
        {
            // Only the ordering slot gets a typed default; the caller's predicate fills the middle
            // position.
            return this.m_client.GetAllRequest(propertyAccessExpression, predicate, default(System.Linq.Expressions.Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>>), repositoryId, skipCount, topCount);
        }

        /// <summary>
        /// Calls WSGSharp.GetAllRequest.
        /// </summary>
        public IGetAllRequestMessage<T> GetAllRequest<TExpr>(string repositoryId, System.Linq.Expressions.Expression<Func<T, TExpr>> propertyAccessExpression, System.Linq.Expressions.Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression, UInt32 skipCount = 0, UInt32 topCount = 0)
        {
            // The typed default sits in the predicate slot, keeping the ordering in third position
            // where the client overload expects it.
            return this.m_client.GetAllRequest(propertyAccessExpression, default(System.Linq.Expressions.Expression<Func<T, bool>>), orderbyExpression, repositoryId, skipCount, topCount);
        }

        /// <summary>
        /// Calls WSGSharp.GetAllRequest.
        /// </summary>
        public IGetAllRequestMessage<T> GetAllRequest<TExpr>(string repositoryId, System.Linq.Expressions.Expression<Func<T, TExpr>> propertyAccessExpression, System.Linq.Expressions.Expression<Func<T, bool>> predicate, System.Linq.Expressions.Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression, UInt32 skipCount = 0, UInt32 topCount = 0)
        {
            // Every slot is filled by the caller, so nothing is defaulted; no authentication token
            // is passed to any request builder.
            return this.m_client.GetAllRequest(propertyAccessExpression, predicate, orderbyExpression, repositoryId, skipCount, topCount);
        }

        /// <summary>
        /// Calls WSGSharp.GetAllRequest.
        /// </summary>
        public IGetAllRequestMessage<T> GetAllRequest(string repositoryId, System.Linq.Expressions.Expression<Func<T, bool>> predicate, UInt32 skipCount = 0, UInt32 topCount = 0)
        {
            // Calls the client's predicate-first overload, which has no projection slot, and
            // supplies a typed default for the ordering.
            return this.m_client.GetAllRequest(predicate, default(System.Linq.Expressions.Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>>), repositoryId, skipCount, topCount);
        }

        /// <summary>
        /// Calls WSGSharp.GetAllRequest.
        /// </summary>
        public IGetAllRequestMessage<T> GetAllRequest(string repositoryId, System.Linq.Expressions.Expression<Func<T, bool>> predicate, System.Linq.Expressions.Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression, UInt32 skipCount = 0, UInt32 topCount = 0)
        {
            // Same predicate-first client overload, with both expressions supplied by the caller.
            return this.m_client.GetAllRequest(predicate, orderbyExpression, repositoryId, skipCount, topCount);
        }

        /// <summary>
        /// Calls WSGSharp.Get.
        /// </summary>
        /// <param name="authenticationToken"> Authentication Token. If null, not used. </param>
        public T Get(string repositoryId, System.Guid id, string authenticationToken = null)
        {
            // Guid.ToString() with no format gives the 36-character hyphenated form, 8-4-4-4-12
            // hex digits, and that string is the key the client receives. With no projection
            // argument, the type arguments are written out as T, T and a typed default is passed,
            // so the generic Get<T, TExpr> can still be called.
            return this.m_client.Get<T, T>(id.ToString(), default(System.Linq.Expressions.Expression<Func<T, T>>), repositoryId, authenticationToken);
        }

        /// <summary>
        /// Calls WSGSharp.Get.
        /// </summary>
        /// <param name="authenticationToken"> Authentication Token. If null, not used. </param>
        public T Get<TExpr>(string repositoryId, System.Guid id, System.Linq.Expressions.Expression<Func<T, TExpr>> propertyAccessExpression, string authenticationToken = null)
        {
            // Same id-to-string conversion as above, with the caller's projection fixing TExpr.
            return this.m_client.Get<T, TExpr>(id.ToString(), propertyAccessExpression, repositoryId, authenticationToken);
        }

        /// <summary>
        /// Calls WSGSharp.Get.
        /// </summary>
        /// <param name="authenticationToken"> Authentication Token. If null, not used. </param>
        public T Get(string repositoryId, System.Linq.Expressions.Expression<Func<T, bool>> predicate, string authenticationToken = null)
        {
            // Looks up one item by predicate instead of by id. Type arguments are inferred from
            // the predicate.
            return this.m_client.Get(predicate, repositoryId, authenticationToken);
        }

        /// <summary>
        /// Calls WSGSharp.Get.
        /// </summary>
        /// <param name="authenticationToken"> Authentication Token. If null, not used. </param>
        public T Get<TExpr>(string repositoryId, System.Linq.Expressions.Expression<Func<T, TExpr>> propertyAccessExpression, System.Linq.Expressions.Expression<Func<T, bool>> predicate, string authenticationToken = null)
        {
            // Projection and predicate together, with explicit type arguments T and TExpr.
            return this.m_client.Get<T, TExpr>(propertyAccessExpression, predicate, repositoryId, authenticationToken);
        }

        /// <summary>
        /// Calls WSGSharp.GetRequest.
        /// </summary>
        public ISingleItemRequestMessage<T> GetRequest<TExpr>(string repositoryId, System.Guid id, System.Linq.Expressions.Expression<Func<T, TExpr>> propertyAccessExpression)
        {

            // Builds a single-item request by id with a projection, without sending it. There is
            // no token parameter, so any authentication is handled outside this call.
            return this.m_client.GetRequest(id.ToString(), propertyAccessExpression, repositoryId);
        }

        /// <summary>
        /// Calls WSGSharp.GetRequest.
        /// </summary>
        public ISingleItemRequestMessage<T> GetRequest(string repositoryId, System.Guid id)
        {
            // Same as the id request above but with no projection. The typed default
            // Expression<Func<T, T>> fixes the second type argument as T.
            return this.m_client.GetRequest(id.ToString(), default(System.Linq.Expressions.Expression<Func<T, T>>), repositoryId);
        }

        /// <summary>
        /// Calls WSGSharp.GetRequest.
        /// </summary>
        public ISingleItemRequestMessage<T> GetRequest(string repositoryId, System.Linq.Expressions.Expression<Func<T, bool>> predicate)
        {
            // Predicate-only request. As with GetAll, a bool-returning lambda binds to this
            // non-generic overload rather than to the projection overload below.
            return this.m_client.GetRequest(predicate, repositoryId);
        }

        /// <summary>
        /// Calls WSGSharp.GetRequest.
        /// </summary>
        public ISingleItemRequestMessage<T> GetRequest<TExpr>(string repositoryId, System.Linq.Expressions.Expression<Func<T, TExpr>> propertyAccessExpression)
        {
            // Projection with no filter. The predicate slot gets a typed default so the
            // two-expression client overload is chosen.
            return this.m_client.GetRequest(propertyAccessExpression, default(System.Linq.Expressions.Expression<Func<T, bool>>), repositoryId);
        }

        /// <summary>
        /// Calls WSGSharp.GetRequest.
        /// </summary>
        public ISingleItemRequestMessage<T> GetRequest<TExpr>(string repositoryId, System.Linq.Expressions.Expression<Func<T, TExpr>> propertyAccessExpression, System.Linq.Expressions.Expression<Func<T, bool>> predicate)
        {
            // Projection and filter both forwarded, followed by repositoryId.
            return this.m_client.GetRequest(propertyAccessExpression, predicate, repositoryId);
        }
        
        /// <summary>
        /// Calls WSGSharp.Update.
        /// </summary>
        /// <param name="authenticationToken"> Authentication Token. If null, not used. </param>
        public virtual void Update<TIn>(string repositoryId, System.Guid id, T input, System.Linq.Expressions.Expression<Func<T, TIn>> propertyAccessExpression, string authenticationToken = null)
        {
            // Virtual, so derived classes can override how updates are sent. The input entity and
            // the expression go to the client together with the string form of id, and the call
            // returns nothing, so any failure surfaces only as an exception from the client.
            this.m_client.Update(id.ToString(), input, propertyAccessExpression, repositoryId, authenticationToken);
        }

        /// <summary>
        /// Calls WSGSharp.Update.
        /// </summary>
        /// <param name="authenticationToken"> Authentication Token. If null, not used. </param>
        public virtual void Update(string repositoryId, System.Guid id, IExpressionBuilder<T> exprBuilder, string authenticationToken = null)
        {
            // Takes an IExpressionBuilder<T> instead of an entity and an expression. The builder
            // object is forwarded as is.
            this.m_client.Update(id.ToString(), exprBuilder, repositoryId, authenticationToken);
        }

        /// <summary>
        /// Calls WSGSharp.UpdateRequest.
        /// </summary>
        public virtual ISingleItemRequestMessage<T> UpdateRequest<TIn, TOut>(string repositoryId, System.Guid id, T input, System.Linq.Expressions.Expression<Func<T, TIn>> inExpression, System.Linq.Expressions.Expression<Func<T, TOut>> outExpression)
        {
            // Builds the update as a message instead of sending it. inExpression is passed with
            // input, and outExpression comes after it, before repositoryId.
            return this.m_client.UpdateRequest(id.ToString(), input, inExpression, outExpression, repositoryId);
        }

        /// <summary>
        /// Calls WSGSharp.UpdateRequest.
        /// </summary>
        public virtual ISingleItemRequestMessage<T> UpdateRequest<TOut>(string repositoryId, System.Guid id, IExpressionBuilder<T> exprBuilder, System.Linq.Expressions.Expression<Func<T, TOut>> outExpression)
        {
            // Builder-based update message with an output expression. The builder replaces the
            // entity and input-expression pair used by the previous overload.
            return this.m_client.UpdateRequest(id.ToString(), exprBuilder, outExpression, repositoryId);
        }

        /// <summary>
        /// Calls WSGSharp.UpdateRequest.
        /// </summary>
        public virtual ISingleItemRequestMessage<T> UpdateRequest<TIn>(string repositoryId, System.Guid id, T input, System.Linq.Expressions.Expression<Func<T, TIn>> inExpression)
        {
            // Entity-based update message with no output expression. This calls a separate client
            // overload instead of passing a default for it.
            return this.m_client.UpdateRequest(id.ToString(), input, inExpression, repositoryId);
        }

        /// <summary>
        /// Calls WSGSharp.UpdateRequest.
        /// </summary>
        public virtual ISingleItemRequestMessage<T> UpdateRequest(string repositoryId, System.Guid id, IExpressionBuilder<T> exprBuilder)
        {
            // Builder-based update message with neither input nor output expression beyond the
            // builder itself.
            return this.m_client.UpdateRequest(id.ToString(), exprBuilder, repositoryId);
        }
    }

    /// <summary>
    /// Abstract class for registering BTS entities to Server.
    /// </summary>
    public abstract class GetClass<T> where T : BtsEntity
    {
        /// <summary>
        /// Holds the client that every read in this class forwards to. It is fixed at construction,
        /// and the class has no update members that could write through it.
        /// </summary>
        protected readonly Client m_client;

        /// <summary>
        /// Registers T under className in the same way as the update-capable wrapper, so a type
        /// handled by either class goes through RegisterType once per instance.
        /// </summary>
        protected GetClass(Client client, string className)
        {
            this.m_client = client;
            // Runs before any derived constructor body, so T is known to the client by the time a
            // forwarding method can be called.
            this.m_client.RegisterType(typeof(T), className);
        }

        /// <summary>
        /// Calls WSGSharp.GetAll.
        /// </summary>
        /// <param name="authenticationToken"> Authentication Token. If null, not used. </param>
        public IEnumerable<T> GetAll(string repositoryId, System.Linq.Expressions.Expression<Func<T, bool>> predicate, UInt32 skipCount = 0, UInt32 topCount = 0, string authenticationToken = null)
        {
            // Filter query with paging. When the lambda returns bool, this non-generic overload
            // wins over the generic projection overload of the same shape.
            return this.m_client.GetAll(predicate, repositoryId, skipCount, topCount, authenticationToken);
        }

        /// <summary>
        /// Calls WSGSharp.GetAll.
        /// </summary>
        /// <param name="authenticationToken"> Authentication Token. If null, not used. </param>
        public IEnumerable<T> GetAll(string repositoryId, System.Linq.Expressions.Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression, UInt32 skipCount = 0, UInt32 topCount = 0, string authenticationToken = null)
        {
            // Passes an ordering that maps the full sequence to an ordered sequence, with no
            // filter or projection.
            return this.m_client.GetAll(orderbyExpression, repositoryId, skipCount, topCount, authenticationToken);
        }

        /// <summary>
        /// Calls WSGSharp.GetAll.
        /// </summary>
        /// <param name="authenticationToken"> Authentication Token. If null, not used. </param>
        public IEnumerable<T> GetAll<TExpr>(string repositoryId, System.Linq.Expressions.Expression<Func<T, TExpr>> propertyAccessExpression, UInt32 skipCount = 0, UInt32 topCount = 0, string authenticationToken = null)
        {
            // Projection only. TExpr comes from the lambda, but the returned items are still of
            // type T.
            return this.m_client.GetAll(propertyAccessExpression, repositoryId, skipCount, topCount, authenticationToken);
        }

        /// <summary>
        /// Calls WSGSharp.GetAll.
        /// </summary>
        /// <param name="authenticationToken"> Authentication Token. If null, not used. </param>
        public IEnumerable<T> GetAll<TExpr>(string repositoryId, System.Linq.Expressions.Expression<Func<T, TExpr>> propertyAccessExpression, System.Linq.Expressions.Expression<Func<T, bool>> predicate, UInt32 skipCount = 0, UInt32 topCount = 0, string authenticationToken = null)
        {
            // Projection then predicate, in the order the client overload takes them.
            return this.m_client.GetAll(propertyAccessExpression, predicate, repositoryId, skipCount, topCount, authenticationToken);
        }

        /// <summary>
        /// Calls WSGSharp.GetAll.
        /// </summary>
        /// <param name="authenticationToken"> Authentication Token. If null, not used. </param>
        public IEnumerable<T> GetAll<TExpr>(string repositoryId, System.Linq.Expressions.Expression<Func<T, TExpr>> propertyAccessExpression, System.Linq.Expressions.Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression, UInt32 skipCount = 0, UInt32 topCount = 0, string authenticationToken = null)
        {
            // Projection and ordering, using the client's two-expression overload with no
            // defaulted slot.
            return this.m_client.GetAll(propertyAccessExpression, orderbyExpression, repositoryId, skipCount, topCount, authenticationToken);
        }

        /// <summary>
        /// Calls WSGSharp.GetAll.
        /// </summary>
        /// <param name="authenticationToken"> Authentication Token. If null, not used. </param>
        public IEnumerable<T> GetAll(string repositoryId, System.Linq.Expressions.Expression<Func<T, bool>> predicate, System.Linq.Expressions.Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression, UInt32 skipCount = 0, UInt32 topCount = 0, string authenticationToken = null)
        {
            // Predicate and ordering with no projection.
            return this.m_client.GetAll(predicate, orderbyExpression, repositoryId, skipCount, topCount, authenticationToken);
        }

        /// <summary>
        /// Calls WSGSharp.GetAll.
        /// </summary>
        /// <param name="authenticationToken"> Authentication Token. If null, not used. </param>
        public IEnumerable<T> GetAll<TExpr>(string repositoryId, System.Linq.Expressions.Expression<Func<T, TExpr>> propertyAccessExpression, System.Linq.Expressions.Expression<Func<T, bool>> predicate, System.Linq.Expressions.Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression, UInt32 skipCount = 0, UInt32 topCount = 0, string authenticationToken = null)
        {
            // All three expressions are forwarded in projection, predicate, ordering order,
            // followed by paging values and the optional token.
            return this.m_client.GetAll(propertyAccessExpression, predicate, orderbyExpression, repositoryId, skipCount, topCount, authenticationToken);
        }

        /// <summary>
        /// Calls WSGSharp.GetAllRequest.
        /// </summary>
        public IGetAllRequestMessage<T> GetAllRequest<TExpr>(string repositoryId, System.Linq.Expressions.Expression<Func<T, TExpr>> propertyAccessExpression, UInt32 skipCount = 0, UInt32 topCount = 0)
        {
            // Both the filter and the ordering are absent, so typed defaults fill those two slots
            // of the three-expression client overload.
            return this.m_client.GetAllRequest(propertyAccessExpression, default(System.Linq.Expressions.Expression<Func<T, bool>>), default(System.Linq.Expressions.Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>>), repositoryId, skipCount, topCount);
        }

        /// <summary>
        /// Calls WSGSharp.GetAllRequest.
        /// </summary>
        public IGetAllRequestMessage<T> GetAllRequest<TExpr>(string repositoryId, System.Linq.Expressions.Expression<Func<T, TExpr>> propertyAccessExpression, System.Linq.Expressions.Expression<Func<T, bool>> predicate, UInt32 skipCount = 0, UInt32 topCount = 0)
        {
            // Fills only the ordering slot with a typed default.
            return this.m_client.GetAllRequest(propertyAccessExpression, predicate, default(System.Linq.Expressions.Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>>), repositoryId, skipCount, topCount);
        }

        /// <summary>
        /// Calls WSGSharp.GetAllRequest.
        /// </summary>
        public IGetAllRequestMessage<T> GetAllRequest<TExpr>(string repositoryId, System.Linq.Expressions.Expression<Func<T, TExpr>> propertyAccessExpression, System.Linq.Expressions.Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression, UInt32 skipCount = 0, UInt32 topCount = 0)
        {
            // Fills only the predicate slot with a typed default, leaving the ordering third.
            return this.m_client.GetAllRequest(propertyAccessExpression, default(System.Linq.Expressions.Expression<Func<T, bool>>), orderbyExpression, repositoryId, skipCount, topCount);
        }

        /// <summary>
        /// Calls WSGSharp.GetAllRequest.
        /// </summary>
        public IGetAllRequestMessage<T> GetAllRequest<TExpr>(string repositoryId, System.Linq.Expressions.Expression<Func<T, TExpr>> propertyAccessExpression, System.Linq.Expressions.Expression<Func<T, bool>> predicate, System.Linq.Expressions.Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression, UInt32 skipCount = 0, UInt32 topCount = 0)
        {
            // Nothing is defaulted; the message is built from all three caller expressions.
            return this.m_client.GetAllRequest(propertyAccessExpression, predicate, orderbyExpression, repositoryId, skipCount, topCount);
        }

        /// <summary>
        /// Calls WSGSharp.GetAllRequest.
        /// </summary>
        public IGetAllRequestMessage<T> GetAllRequest(string repositoryId, System.Linq.Expressions.Expression<Func<T, bool>> predicate, UInt32 skipCount = 0, UInt32 topCount = 0)
        {
            // Predicate-first client overload with the ordering defaulted. There is no projection
            // slot in this path.
            return this.m_client.GetAllRequest(predicate, default(System.Linq.Expressions.Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>>), repositoryId, skipCount, topCount);
        }

        /// <summary>
        /// Calls WSGSharp.GetAllRequest.
        /// </summary>
        public IGetAllRequestMessage<T> GetAllRequest(string repositoryId, System.Linq.Expressions.Expression<Func<T, bool>> predicate, System.Linq.Expressions.Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression, UInt32 skipCount = 0, UInt32 topCount = 0)
        {
            // Predicate and ordering are both passed as given to the predicate-first overload.
            return this.m_client.GetAllRequest(predicate, orderbyExpression, repositoryId, skipCount, topCount);
        }

        /// <summary>
        /// Calls WSGSharp.Get.
        /// </summary>
        /// <param name="authenticationToken"> Authentication Token. If null, not used. </param>
        public T Get(string repositoryId, System.Guid id, string authenticationToken = null)
        {
            // Fetches by id with no projection. The id becomes its hyphenated 36-character string,
            // and Expression<Func<T, T>> is given as a typed default so TExpr is fixed to T.
            return this.m_client.Get<T, T>(id.ToString(), default(System.Linq.Expressions.Expression<Func<T, T>>), repositoryId, authenticationToken);
        }

        /// <summary>
        /// Calls WSGSharp.Get.
        /// </summary>
        /// <param name="authenticationToken"> Authentication Token. If null, not used. </param>
        public T Get<TExpr>(string repositoryId, System.Guid id, System.Linq.Expressions.Expression<Func<T, TExpr>> propertyAccessExpression, string authenticationToken = null)
        {
            // Fetch by id with the caller's projection. The client's Get takes both type arguments
            // explicitly.
            return this.m_client.Get<T, TExpr>(id.ToString(), propertyAccessExpression, repositoryId, authenticationToken);
        }

        /// <summary>
        /// Calls WSGSharp.Get.
        /// </summary>
        /// <param name="authenticationToken"> Authentication Token. If null, not used. </param>
        public T Get(string repositoryId, System.Linq.Expressions.Expression<Func<T, bool>> predicate, string authenticationToken = null)
        {
            // Single item chosen by predicate; the optional token is forwarded unchanged,
            // including when it is null.
            return this.m_client.Get(predicate, repositoryId, authenticationToken);
        }

        /// <summary>
        /// Calls WSGSharp.Get.
        /// </summary>
        /// <param name="authenticationToken"> Authentication Token. If null, not used. </param>
        public T Get<TExpr>(string repositoryId, System.Linq.Expressions.Expression<Func<T, TExpr>> propertyAccessExpression, System.Linq.Expressions.Expression<Func<T, bool>> predicate, string authenticationToken = null)
        {
            // Projection and predicate for one item, with the token last.
            return this.m_client.Get<T, TExpr>(propertyAccessExpression, predicate, repositoryId, authenticationToken);
        }

        /// <summary>
        /// Calls WSGSharp.GetRequest.
        /// </summary>
        public ISingleItemRequestMessage<T> GetRequest<TExpr>(string repositoryId, System.Guid id, System.Linq.Expressions.Expression<Func<T, TExpr>> propertyAccessExpression)
        {
            // Returns a request message for one item by id and projection; it does not execute it.
            return this.m_client.GetRequest(id.ToString(), propertyAccessExpression, repositoryId);
        }

        /// <summary>
        /// Calls WSGSharp.GetRequest.
        /// </summary>
        public ISingleItemRequestMessage<T> GetRequest(string repositoryId, System.Guid id)
        {
            // Request by id with no projection, using a typed default whose type argument is T.
            return this.m_client.GetRequest(id.ToString(), default(System.Linq.Expressions.Expression<Func<T, T>>), repositoryId);
        }

        /// <summary>
        /// Calls WSGSharp.GetRequest.
        /// </summary>
        public ISingleItemRequestMessage<T> GetRequest(string repositoryId, System.Linq.Expressions.Expression<Func<T, bool>> predicate)
        {
            // Predicate-only single-item request. It calls a client overload that has no
            // projection slot.
            return this.m_client.GetRequest(predicate, repositoryId);
        }

        /// <summary>
        /// Calls WSGSharp.GetRequest.
        /// </summary>
        public ISingleItemRequestMessage<T> GetRequest<TExpr>(string repositoryId, System.Linq.Expressions.Expression<Func<T, TExpr>> propertyAccessExpression)
        {
            // Projection-only request, with the predicate slot filled by a typed default.
            return this.m_client.GetRequest(propertyAccessExpression, default(System.Linq.Expressions.Expression<Func<T, bool>>), repositoryId);
        }

        /// <summary>
        /// Calls WSGSharp.GetRequest.
        /// </summary>
        public ISingleItemRequestMessage<T> GetRequest<TExpr>(string repositoryId, System.Linq.Expressions.Expression<Func<T, TExpr>> propertyAccessExpression, System.Linq.Expressions.Expression<Func<T, bool>> predicate)
        {
            // Projection and predicate request. The class has no update members, so this is the
            // last forwarder.
            return this.m_client.GetRequest(propertyAccessExpression, predicate, repositoryId);
        }
    }
}

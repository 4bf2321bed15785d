/*
 * Base class for wrappers whose items of type T are tied to an owner. Creation stays protected,
 * and removal is left to subclasses. Updates go through one expression builder. Update and
 * UpdateRequest first let the subclass add its owner expression for the id, then add the chosen
 * properties of input, and finally hand the builder to the client under the id's string form. The
 * constructor registers T under a class name before any of these can run.
 */
using System;
using System.Linq.Expressions;
using WSGSharp;
namespace LantaRo
{
    public abstract class OwnedClass<T> where T : BtsEntity
    {
        /// <summary>
        /// Set once by the constructor; used by create, update and request methods alike.
        /// </summary>
        protected readonly Client m_client;

        /// <summary>
        /// Subclasses add whatever owner data an update for this id needs; both update paths call
        /// this before the input properties are added.
        /// </summary>
        protected abstract void AddOwnerUpdateExpression(Guid id, IExpressionBuilder<T> exprBuilder);

        protected OwnedClass(Client client, string className)
        {
            m_client = client;
            client.RegisterType(typeof(T), className);
        }

        protected T Create<TIn>(string repositoryId, T input, Expression<Func<T, TIn>> propertyAccessExpression, string authenticationToken = null)
        {
            // The third type argument T and the selector x => x return the created entity whole.
            return m_client.Create<T, TIn, T>(input, propertyAccessExpression, x => x, repositoryId, authenticationToken, ignoreNullValues: true);
        }

        protected T Create(string repositoryId, IExpressionBuilder<T> treeBuilder, string authenticationToken = null)
        {
            return m_client.Create<T, T>(treeBuilder, x => x, repositoryId, authenticationToken, ignoreNullValues: true);
        }

        protected T Create<TIn, TOut>(string repositoryId, T input, Expression<Func<T, TIn>> inExpression, Expression<Func<T, TOut>> outExpression, string authenticationToken = null)
        {
            return m_client.Create(input, inExpression, outExpression, repositoryId, authenticationToken, ignoreNullValues: true);
        }

        protected T Create<TOut>(string repositoryId, IExpressionBuilder<T> treeBuilder, Expression<Func<T, TOut>> outExpression, string authenticationToken = null)
        {
            return m_client.Create(treeBuilder, outExpression, repositoryId, authenticationToken, ignoreNullValues: true);
        }

        protected ICreateRequestMessage<T> CreateRequest(string repositoryId, IExpressionBuilder<T> treeBuilder)
        {
            return m_client.CreateRequest(treeBuilder, repositoryId, ignoreNullValues: true);
        }

        protected ICreateRequestMessage<T> CreateRequest<TIn>(string repositoryId, T input, Expression<Func<T, TIn>> inExpression)
        {
            return m_client.CreateRequest(input, inExpression, repositoryId, ignoreNullValues: true);
        }

        protected ICreateRequestMessage<T> CreateRequest<TIn, TOut>(string repositoryId, T input, Expression<Func<T, TIn>> inExpression, Expression<Func<T, TOut>> outExpression, bool ignoreNullValues = true)
        {
            // The only create form here where the caller can set ignoreNullValues; it defaults to
            // true.
            return m_client.CreateRequest(input, inExpression, outExpression, repositoryId, ignoreNullValues);
        }

        public void Update<TIn>(string repositoryId, Guid id, T input, Expression<Func<T, TIn>> propertyAccessExpression, string authenticationToken = null)
        {
            // A fresh builder for each call, so updates never share expressions.
            var exprBuilder = m_client.CreateExpressionBuilder<T>();

            // Called first, so the owner expression is in the builder before any input property.
            AddOwnerUpdateExpression(id, exprBuilder);

            // Only the properties chosen by propertyAccessExpression are taken from input.
            exprBuilder.Add(input, propertyAccessExpression);

            // The builder, now holding both the owner expression and the input, goes out in a
            // single update keyed by the id string.
            m_client.Update(id.ToString(), exprBuilder, repositoryId, authenticationToken);
        }

        public abstract void Delete(string repositoryId, Guid id, string authenticationToken = null);

        public ISingleItemRequestMessage<T> UpdateRequest<TIn>(string repositoryId, Guid id, T input, Expression<Func<T, TIn>> inExpression)
        {
            // Delegates with TOut set to T and a null output expression.
            return UpdateRequest<TIn, T>(repositoryId, id, input, inExpression, null);
        }

        public ISingleItemRequestMessage<T> UpdateRequest<TIn, TOut>(string repositoryId, Guid id, T input, Expression<Func<T, TIn>> inExpression, Expression<Func<T, TOut>> outExpression)
        {
            var exprBuilder = m_client.CreateExpressionBuilder<T>();

            // Same order as Update: the owner expression is added before the input properties.
            AddOwnerUpdateExpression(id, exprBuilder);

            exprBuilder.Add(input, inExpression);

            // Unlike Update, this returns a message and can carry an output expression choosing
            // what comes back.
            return m_client.UpdateRequest(id.ToString(), exprBuilder, outExpression, repositoryId);
        }

        /// <summary>
        /// Each subclass must provide the delete message for an owned item.
        /// </summary>
        public abstract IDeleteRequestMessage<T> DeleteRequest(string repositoryId, Guid id);
    }
}

/*
 * Base class for entity wrappers whose subclasses can create items of type T but must supply their
 * own removal. The constructor registers T with the shared client under the given class name. The
 * protected Create and CreateRequest overloads then forward to that client together with the
 * repository id. Each Create hard-codes ignoreNullValues: true. The overloads without an output
 * expression ask for the whole entity back through the identity selector x => x.
 */
using System;
using WSGSharp;
using System.Linq.Expressions;

namespace LantaRo
{
    public abstract class CreateDeleteOwnedClass<T> where T : BtsEntity
    {
        /// <summary>
        /// Set once in the constructor and used by every method, so all calls from one instance go
        /// through the same client and its type registration.
        /// </summary>
        protected readonly Client m_client;

        protected CreateDeleteOwnedClass(Client client, string className)
        {
            m_client = client;
            // Registration happens inside the constructor, so T is registered before any derived
            // method can reach m_client.
            client.RegisterType(typeof(T), className);
        }

        protected T Create<TIn>(string repositoryId, T input, Expression<Func<T, TIn>> propertyAccessExpression, string authenticationToken = null)
        {
            // The selector x => x returns the created entity in full; use the TOut overload to get
            // only some properties back.
            return m_client.Create(input, propertyAccessExpression, x => x, repositoryId, authenticationToken, ignoreNullValues: true);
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

        /// <summary>
        /// This is the only creation form here that lets the caller pass ignoreNullValues; it
        /// defaults to true like the others.
        /// </summary>
        protected ICreateRequestMessage<T> CreateRequest<TIn, TOut>(string repositoryId, T input, Expression<Func<T, TIn>> inExpression, Expression<Func<T, TOut>> outExpression, bool ignoreNullValues = true)
        {
            return m_client.CreateRequest(input, inExpression, outExpression, repositoryId, ignoreNullValues);
        }

        /// <summary>
        /// No default is given, so each subclass must decide how an item is removed by its Guid.
        /// </summary>
        public abstract void Delete(string repositoryId, Guid id, string authenticationToken = null);

        public abstract IDeleteRequestMessage<T> DeleteRequest(string repositoryId, Guid id);
    }
}

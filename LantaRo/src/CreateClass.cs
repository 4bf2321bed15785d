/*
 * Base class for creating entities of type T through a shared Client. The constructor registers T
 * with the client under a class name. Each protected helper reorders its arguments into the
 * client's order (input or tree builder, expressions, repository id, token) and forwards the call.
 * Create overloads return the resulting T, and CreateRequest overloads return an
 * ICreateRequestMessage<T> instead.
 */
using System;
using System.IO;
using System.Linq.Expressions;
using System.Net.Http;
using WSGSharp;

namespace LantaRo
{
    public abstract class CreateClass<T> where T : BtsEntity
    {
        protected readonly Client m_client;
        /// <summary>
        /// Registration runs in the constructor, so it comes before any helper call made through
        /// this instance.
        /// </summary>
        protected CreateClass(Client client, string className)
        {
            m_client = client;
            client.RegisterType(typeof(T), className);
        }

        /// <summary>
        /// Passes x =&gt; x, the identity of T, as the output expression, so only the input side is
        /// chosen by the caller.
        /// </summary>
        protected T Create<TIn>(string repositoryId, T input, Expression<Func<T, TIn>> propertyAccessExpression, string authenticationToken = null)
        {
            return m_client.Create(input, propertyAccessExpression, x => x, repositoryId, authenticationToken);
        }
        protected T Create(string repositoryId, IExpressionBuilder<T> treeBuilder, string authenticationToken = null)
        {
            // Unlike the other Create overloads, this one sets ignoreNullValues: true explicitly.
            // It names both type arguments as T because the identity output x => x has result type
            // T.
            return m_client.Create<T, T>(treeBuilder, x => x, repositoryId, authenticationToken, ignoreNullValues: true);
        }
        protected T Create<TIn, TOut>(string repositoryId, T input, Expression<Func<T, TIn>> inExpression, Expression<Func<T, TOut>> outExpression, string authenticationToken = null)
        {
            return m_client.Create(input, inExpression, outExpression, repositoryId, authenticationToken);
        }
        protected T Create<TOut>(string repositoryId, IExpressionBuilder<T> treeBuilder, Expression<Func<T, TOut>> outExpression, string authenticationToken = null)
        {
            return m_client.Create(treeBuilder, outExpression, repositoryId, authenticationToken);
        }
        /// <summary>
        /// The CreateRequest overloads take no authentication token, and they pass repositoryId by
        /// name.
        /// </summary>
        protected ICreateRequestMessage<T> CreateRequest(string repositoryId, IExpressionBuilder<T> treeBuilder)
        {
            return m_client.CreateRequest<T>(treeBuilder, repositoryId: repositoryId);
        }
        protected ICreateRequestMessage<T> CreateRequest<TIn> (string repositoryId, T input, Expression<Func<T, TIn>> inExpression)
        {
            return m_client.CreateRequest<T, TIn>(input, inExpression, repositoryId: repositoryId);
        }
        /// <summary>
        /// ignoreNullValues defaults to true here and is forwarded positionally, right after
        /// repositoryId.
        /// </summary>
        protected ICreateRequestMessage<T> CreateRequest<TIn, TOut>(string repositoryId, T input, Expression<Func<T, TIn>> inExpression, Expression<Func<T, TOut>> outExpression, bool ignoreNullValues = true)
        {
            return m_client.CreateRequest(input, inExpression, outExpression, repositoryId, ignoreNullValues);
        }

    }
}

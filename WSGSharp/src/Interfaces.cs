using System;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http.Headers;
using System.Linq.Expressions;

namespace WSGSharp
{
    /// <summary>
    /// The direction in which to navigate.
    /// </summary>
    public enum Direction
    {
        /// <summary>
        /// Forward is the first member, so it has the value 0 and is what default(Direction) and an
        /// unset Direction field hold; a request that never picks a direction navigates forward.
        /// </summary>
        Forward, //requests will navigate to the next page
        /// <summary>
        /// Backward has the value 1. Reordering or inserting members shifts these numbers and
        /// changes the meaning of any stored or cast Direction values.
        /// </summary>
        Backward //requests will navigate to the previous page
    }

    /// <summary>
    /// Represents a request to create.
    /// </summary>
    /// <typeparam name="T">The type of the object being created.</typeparam>
    public interface ICreateRequestMessage<T> : ISingleItemRequestMessage<T>
    {
        /// <summary>
        /// The temporary id of the object being created.  This value will be the same as the ID property if a link to the object exists.
        /// </summary>
        Guid TemporaryId { get; }
    }
    
    /// <summary>
    /// Represents a request to create, retrieve, update, or delete.
    /// </summary>
    public interface ICrudRequestMessage
    {
        /// <summary>
        /// Gets the resulting object from this request.
        /// </summary>
        /// <remarks>
        ///  <para>Accessing this property will cause a network call to occur.</para>
        /// </remarks>
        object Response { get; }
        /// <summary>
        /// Gets the request message built by this object.
        /// </summary>
        HttpRequestMessage RequestMessage { get; }
        /// <summary>
        /// Sets the response message for this object.
        /// </summary>
        HttpResponseMessage ResponseMessage { set; }
    }
    
    /// <summary>
    /// Represents a request to create, retrieve, update, or delete.
    /// </summary>
    /// <typeparam name="T">The type of the results.</typeparam>
    public interface ICrudRequestMessage<T> : ICrudRequestMessage
    {
        /// <summary>
        /// Gets the resulting object from this request.
        /// </summary>
        /// <remarks>
        ///  <para>Accessing this property will cause a network call to occur.</para>
        /// </remarks>
        new T Response { get; }
    }
    
    /// <summary>
    /// Represents the ability to build and process an OData expand clause.
    /// </summary>
    /// <typeparam name="T">The type of the object being expanded to</typeparam>
    public interface IExpressionBuilder<T>
    {
        /// <summary>
        /// Adds a scalar to the expression.
        /// </summary>
        /// <typeparam name="TExpr">The scalar value being added to the expression.</typeparam>
        /// <param name="input">The object being expanded to.</param>
        /// <param name="propertyAccessExpression">The property access expression being added.</param>
        void Add<TExpr>(T input, Expression<Func<T, TExpr>> propertyAccessExpression);
        /// <summary>
        /// Add a navigational property to the expression.
        /// </summary>
        /// <typeparam name="TExprBld">The output of the expression builder.</typeparam>
        /// <param name="input">The object being expanded to.</param>
        /// <param name="accessExpression">The .NET access expression to access the navigational property.</param>
        /// <param name="expressionBuilder">The builder used to process the child expression.</param>
        void Add<TExprBld>(T input, Expression<Func<T, TExprBld>> accessExpression, IExpressionBuilder<TExprBld> expressionBuilder);
        /// <summary>
        /// Add a navigational property to the expression
        /// </summary>
        /// <typeparam name="TChld">The type of object returned from the expand.</typeparam>
        /// <typeparam name="TIn">The type of input into the expand clause.</typeparam>
        /// <param name="parentInput">The object within which to expand to.</param>
        /// <param name="childInput">The type of object returned from the expand</param>
        /// <param name="childAccessExpression">The .NET access expression to access the navigational property.</param>
        /// <param name="childInputExpression">The expression to filter the results.</param>
        void Add<TChld, TIn>(T parentInput, TChld childInput, Expression<Func<T, TChld>> childAccessExpression, Expression<Func<TChld, TIn>> childInputExpression);
    }
    
    /// <summary>
    /// A request message to GET information.
    /// </summary>
    /// <typeparam name="T">The type of the object being requested.</typeparam>
    public interface IGetRequestMessage<T> : ICrudRequestMessage
    {
        /// <summary>
        /// Gets the object being requested.
        /// </summary>
        /// <remarks>
        ///  <para>Accessing this property will cause a network call to occur.</para>
        /// </remarks>
        new IEnumerable<T> Response { get; }
    }

    /// <summary>
    /// A proxy to allow a caller to intercept a http request.
    /// </summary>
    public interface IHttpProxy
    {
        /// <summary>
        /// A function to wrap the send http message.
        /// </summary>
        /// <param name="sendFunc">The function to do the sending.</param>
        /// <param name="request">The originating http message request.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <returns>A task containing a task that will be a message response.</returns>
        Task<HttpResponseMessage> SendAsync(Func<HttpRequestMessage, CancellationToken, Task<HttpResponseMessage>> sendFunc, HttpRequestMessage request, CancellationToken cancellationToken);
    }

    /// <summary>
    /// Represents an item that can build an authentication HTTP header.
    /// </summary>
    public interface IAuthenticationHeaderValueProvider
    {
        /// <summary>
        /// Gets the built authentication header value.
        /// </summary>
        AuthenticationHeaderValue AuthenticationHeaderValue { get; }
        /// <summary>
        /// Asynchronously builds the authentication header value.
        /// </summary>
        Task<AuthenticationHeaderValue> GetAuthenticationHeaderValueAsync();
    }

    /// <summary>
    /// Represents a token used for authentication.
    /// </summary>
    /// <remarks>
    ///  <para>A token is a Base64 encoded WS-Security string.</para>
    /// </remarks>
    public interface IToken
    {
        /// <summary>
        /// Gets a Base64 encoded string of the output of <see cref="PlainBase64"/>.
        /// </summary>
        string Base64 { get; }
        /// <summary>
        /// Gets a Base64 encoded stirng of a WS-Security token.
        /// </summary>
        string PlainBase64 { get; }
        /// <summary>
        /// Sets the IMS address.
        /// </summary>
        Uri ImsAddress { set; }
        /// <summary>
        /// Sets the username.
        /// </summary>
        string Username { set; }
        /// <summary>
        /// Sets the password.
        /// </summary>
        string Password { set; }
    }

    /// <summary>
    /// Internal, so it is not part of the public client contract and can be changed without
    /// breaking callers outside this assembly. It exposes two root nodes side by side so consumers
    /// can walk both trees together.
    /// </summary>
    internal interface ITreeBuilder
    {
        /// <summary>
        /// Get-only in the contract, so consumers cannot replace the root; an implementation
        /// decides how and when it is built.
        /// </summary>
        Node ObjNode { get; }
        /// <summary>
        /// Also get-only; it is read through the same Node type as ObjNode, so both roots can be
        /// handled by one traversal.
        /// </summary>
        Node JsonNode { get; }
    }
}

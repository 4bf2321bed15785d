using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.ExceptionServices;
using Newtonsoft.Json.Linq;

namespace WSGSharp
{
    /// <summary>
    /// A request that reads one instance.
    /// </summary>
    public interface ISingleItemRequestMessage<T> : ICrudRequestMessage<T>
    {
    }

    /// <summary>
    /// A request that reads a list of instances.
    /// </summary>
    public interface IGetAllRequestMessage<T> : IGetRequestMessage<T>
    {
    }

    /// <summary>
    /// A request that deletes an instance; its response is null.
    /// </summary>
    public interface IDeleteRequestMessage<T> : ICrudRequestMessage
    {
    }

    /// <summary>
    /// A request built now and sent later, on its own or in a batch. Its response is read once,
    /// from the response message or from a batch part, when Response is first read.
    /// </summary>
    internal abstract class CrudRequestMessage : ICrudRequestMessage
    {
        internal bool m_wasResponseEvaluated;
        internal Exception m_error;
        private object m_response;
        private HttpResponseMessage m_responseMessage;
        private HttpContent m_responseContent;

        protected CrudRequestMessage(HttpMethod method, string requestUri)
            : this(new HttpRequestMessage(method, requestUri))
        {
        }

        protected CrudRequestMessage(HttpRequestMessage request)
        {
            Request = request;
        }

        public HttpRequestMessage Request { get; set; }

        public HttpRequestMessage RequestMessage { get { return Request; } }

        public HttpResponseMessage ResponseMessage { set { m_responseMessage = value; } }

        /// <summary>
        /// An application/http part of a batch response.
        /// </summary>
        public HttpContent ResponseContent { set { m_responseContent = value; } }

        public object Response
        {
            get
            {
                if (!m_wasResponseEvaluated)
                {
                    m_wasResponseEvaluated = true;
                    try
                    {
                        m_response = EvaluateResponse();
                    }
                    catch (Exception ex)
                    {
                        m_error = ex;
                    }
                }
                if (m_error != null)
                {
                    ExceptionDispatchInfo.Capture(m_error).Throw();
                }
                return m_response;
            }
        }

        private object EvaluateResponse()
        {
            if (m_responseMessage == null && m_responseContent != null)
            {
                m_responseMessage = m_responseContent.ReadAsHttpResponseMessageAsync().Result;
            }
            if (m_responseMessage == null)
            {
                throw new InvalidOperationException("The request has not been sent.");
            }
            if (!m_responseMessage.IsSuccessStatusCode)
            {
                try
                {
                    Client.ThrowWsgError(m_responseMessage.Content.ReadAsStringAsync().Result);
                }
                catch (Error ex) when (Request.Method.Equals(HttpMethod.Get) && ex.errorId == "InstanceNotFound")
                {
                    // Same rule as a single GET: a missing instance reads as null.
                    return null;
                }
            }
            return ParseResponse(m_responseMessage);
        }

        public abstract object ParseResponse(HttpResponseMessage response);
    }

    /// <summary>
    /// Reads one instance, by default the first of "instances", shaped by the out tree.
    /// </summary>
    internal class SingleItemRequestMessage<T> : CrudRequestMessage, ISingleItemRequestMessage<T>
    {
        private readonly ITreeBuilder m_outTreeBuilder;

        public SingleItemRequestMessage(HttpMethod method, string requestUri, ITreeBuilder outTreeBuilder)
            : base(method, requestUri)
        {
            m_outTreeBuilder = outTreeBuilder;
        }

        protected virtual Func<JObject, JToken> SelectNode => json => json["instances"]?.First;

        public override object ParseResponse(HttpResponseMessage response)
        {
            var instance = SelectNode(Parser.ReadJson(response)) as JObject;
            return instance == null ? default(T) : Parser.DeserializeObject<T>(instance, m_outTreeBuilder.ObjNode);
        }

        T ICrudRequestMessage<T>.Response => (T)(Response ?? default(T));
    }

    internal class GetRequestMessage<T> : SingleItemRequestMessage<T>
    {
        public GetRequestMessage(string requestUri, ITreeBuilder outTreeBuilder)
            : base(HttpMethod.Get, requestUri, outTreeBuilder)
        {
        }
    }

    /// <summary>
    /// POST of {"instance":…} to the class; the service answers with the created instance.
    /// </summary>
    internal class CreateRequestMessage<T> : SingleItemRequestMessage<T>, ICreateRequestMessage<T>
    {
        public CreateRequestMessage(string requestUri, ITreeBuilder outTreeBuilder)
            : base(HttpMethod.Post, requestUri, outTreeBuilder)
        {
            TemporaryId = Guid.NewGuid();
        }

        public Guid TemporaryId { get; private set; }

        protected override Func<JObject, JToken> SelectNode => json => json["changedInstance"]["instanceAfterChange"];
    }

    /// <summary>
    /// Reads every instance of "instances", each shaped by the out tree.
    /// </summary>
    internal class GetAllRequestMessage<T> : CrudRequestMessage, IGetAllRequestMessage<T>
    {
        private readonly ITreeBuilder m_outTreeBuilder;

        public GetAllRequestMessage(string requestUri, ITreeBuilder outTreeBuilder)
            : base(HttpMethod.Get, requestUri)
        {
            m_outTreeBuilder = outTreeBuilder;
        }

        internal T ParseInstance(JObject instance)
        {
            return Parser.DeserializeObject<T>(instance, m_outTreeBuilder.ObjNode);
        }

        public override object ParseResponse(HttpResponseMessage response)
        {
            return Parser.ReadJson(response)["instances"].Select(x => ParseInstance((JObject)x)).ToList();
        }

        IEnumerable<T> IGetRequestMessage<T>.Response => (IEnumerable<T>)Response;
    }

    /// <summary>
    /// The same request as the list it wraps; each instance also gives its schema and class.
    /// </summary>
    internal class GetAllWithMetadataRequestMessage<T> : CrudRequestMessage
    {
        private readonly GetAllRequestMessage<T> m_request;

        public GetAllWithMetadataRequestMessage(GetAllRequestMessage<T> request)
            : base(request.Request)
        {
            m_request = request;
        }

        public override object ParseResponse(HttpResponseMessage response)
        {
            return Parser.ReadJson(response)["instances"].Select(x => new ObjectWithMetadata<T>
            {
                Metadata = new WSGMetadata { SchemaName = (string)x["schemaName"], ClassName = (string)x["className"] },
                Object = m_request.ParseInstance((JObject)x)
            }).ToList();
        }
    }

    internal class DeleteRequestMessage<T> : CrudRequestMessage, IDeleteRequestMessage<T>
    {
        public DeleteRequestMessage(string requestUri)
            : base(HttpMethod.Delete, requestUri)
        {
        }

        public override object ParseResponse(HttpResponseMessage response)
        {
            return null;
        }
    }
}

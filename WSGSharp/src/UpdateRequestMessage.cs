/*
 * Sends a single-item POST request and reads the result from the instanceAfterChange object nested
 * under changedInstance in the response JSON.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;

namespace WSGSharp
{
    internal class UpdateRequestMessage<T>: SingleItemRequestMessage<T>
    {
        public UpdateRequestMessage(string requestUri, ITreeBuilder outTreeBuilder) 
            : base(HttpMethod.Post, requestUri, outTreeBuilder)
        {
        }

        protected override Func<JObject, JToken> SelectNode => json => json["changedInstance"]["instanceAfterChange"];
    }
}

using System;
using Newtonsoft.Json.Linq;

namespace WSGSharp
{
    /// <summary>
    /// An error that the service answered with: {"errorId":…,"errorMessage":…,"errorDescription":…}.
    /// </summary>
    public class Error : Exception
    {
        public string errorId;

        /// <summary>
        /// Throws when the text is not JSON or names neither an error id nor a message.
        /// </summary>
        public Error(string jsonText)
            : this(ParseError(jsonText))
        {
        }

        public Error(string errorId, string errorMessage, string description)
            : base(description == null ? errorMessage ?? errorId : string.Format("{0} {1}", errorMessage, description))
        {
            this.errorId = errorId;
        }

        private Error(JObject json)
            : this((string)json["errorId"], (string)json["errorMessage"], (string)json["errorDescription"])
        {
        }

        private static JObject ParseError(string jsonText)
        {
            var json = JObject.Parse(jsonText);
            if (json["errorId"] == null && json["errorMessage"] == null)
            {
                throw new FormatException("Not an error: " + jsonText);
            }
            return json;
        }
    }
}

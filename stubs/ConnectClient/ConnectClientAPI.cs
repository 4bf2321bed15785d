// Stands in for the desktop cloud sign-in client (ConnectClientAPI) that ConnectionClientToken.cs
// asks who is signed in, where a service is, and for a token on the signed-in user's behalf.
// The stand-in's signed-in session comes from settings instead of a sign-in window:
//   DALVERIO_CONNECT_USER / DALVERIO_CONNECT_PASSWORD  the signed-in account (none: not signed in)
//   DALVERIO_IMS_URL                                   the token service it asks for tokens
//   DALVERIO_TRANSMITTAL_URL                           what the service directory gives for BTSSvc.URL
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Bentley.Connect.Client.API.V1
{
    public class ConnectClientAPI
    {
        /// <summary>
        /// The service directory: a service name and the setting that holds its URL.
        /// </summary>
        private static readonly Dictionary<string, string> s_services = new Dictionary<string, string>
        {
            { "BTSSvc.URL", "DALVERIO_TRANSMITTAL_URL" },
            { "IMS.URL", "DALVERIO_IMS_URL" },
        };

        private readonly string m_user = Environment.GetEnvironmentVariable("DALVERIO_CONNECT_USER");
        private readonly string m_password = Environment.GetEnvironmentVariable("DALVERIO_CONNECT_PASSWORD");

        public bool IsLoggedIn()
        {
            return !string.IsNullOrEmpty(m_user);
        }

        /// <summary>
        /// The signed-in account, or null when nobody is signed in.
        /// </summary>
        public string GetDefaultUsername()
        {
            return IsLoggedIn() ? m_user : null;
        }

        /// <summary>
        /// The URL the service directory holds for the name, or null for a name it doesn't know.
        /// </summary>
        public string GetBuddiUrl(string name)
        {
            string setting;
            return s_services.TryGetValue(name, out setting) ? Environment.GetEnvironmentVariable(setting) : null;
        }

        /// <summary>
        /// Asks the token service for a bearer token for the relying party on the signed-in user's
        /// behalf; gives it as base64 of its UTF-8 XML, or null when nobody is signed in.
        /// </summary>
        public string GetSerializedDelegateSecurityToken(string relyingParty)
        {
            if (!IsLoggedIn())
                return null;
            var request = new HttpRequestMessage(HttpMethod.Post, "rest/ActiveSTSService/json/IssueEx")
            {
                Content = new StringContent(new JObject
                {
                    { "AppliesTo", relyingParty },
                    { "RequestType", "http://schemas.microsoft.com/idfx/requesttype/issue" },
                    { "KeyType", "http://schemas.microsoft.com/idfx/keytype/bearer" }
                }.ToString(), Encoding.UTF8, "application/json")
            };
            using (var client = new HttpClient { BaseAddress = new Uri(GetBuddiUrl("IMS.URL")) })
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(m_user + ":" + m_password)));
                var response = client.SendAsync(request).Result;
                response.EnsureSuccessStatusCode();
                var token = (string)JObject.Parse(response.Content.ReadAsStringAsync().Result)["RequestedSecurityToken"];
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(token));
            }
        }
    }
}

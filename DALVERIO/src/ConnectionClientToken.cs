/*
 * Obtains a serialized security token for Connect services. GetToken creates a ConnectClientAPI
 * and looks up the BTS service URL. If the client is not logged in, it calls
 * GetServiceAccountToken, which posts the given credentials to an STS endpoint and caches the
 * base64 result for one hour. If the client is logged in, it asks the client for a delegate token
 * instead. Either way, it then checks that the base64 decodes to XML that a default token handler
 * can read. All state is static, so every caller in the process shares the client, URL and cached
 * token.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.IO;
using System.Xml;
using System.IdentityModel.Tokens;
using System.Security.Cryptography;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Bentley.Connect.Client.API.V1;

namespace DALVERIO
{
    /// <summary>
    ///  A class to initialize the authentication process
    /// </summary>
    public class ConnectionClientToken
    {
        /// <summary>
        /// GetToken overwrites these three fields on every call.
        /// </summary>
        private static ConnectClientAPI m_connectClient = null;
        private static string m_btsUrl = null;
        private static string m_serializedToken = null;
        /// <summary>
        /// Default base address for the STS request, used only when the environment variable read
        /// in GetServiceAccountToken is unset.
        /// </summary>
        private static string IMSURL = "https://ims.bentley.com";
        /// <summary>
        /// TokenString holds the base64 form of the issued token, TokenValidTime the UTC instant up
        /// to which it is reused, and CredentialKey the hash of the credentials that obtained it.
        /// </summary>
        class SerializedToken
        {
            public string TokenString { get; set; }
            public DateTimeOffset TokenValidTime { get; set; }
            public string CredentialKey { get; set; }
        }
        /// <summary>
        /// Single cache slot: a successful call with different credentials replaces the entry.
        /// </summary>
        private static SerializedToken m_cachedToken = null;

        /// <summary>
        /// The three values are serialized as one JSON array before hashing, so boundaries stay
        /// distinct. For example, user "a,b" with password "c" gives ["a,b","c",null], while user
        /// "a" with password "b,c" gives ["a","b,c",null]. Only the base64 SHA-256 digest is
        /// stored.
        /// </summary>
        private static string GetCredentialKey(string user, string password, string realm)
        {
            using (var sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new[] { user, password, realm }))));
        }

        /// <summary>
        /// Selects which of the two built-in AppliesTo values is sent when no realm is given.
        /// </summary>
        private static bool use_prod = true;

        /// <summary>
        /// A cached token is returned only for the same user, password and realm that obtained
        /// it, and only until it expires.
        /// </summary>
        public static String GetServiceAccountToken(string user, string password, string realm = null)
        {
            Console.WriteLine("Authenticating...");
            string credentialKey = GetCredentialKey(user, password, realm);
            // A hit needs a matching key and an expiry not yet passed. A miss falls through to a
            // new request, whose result overwrites the cache.
            if (m_cachedToken != null && m_cachedToken.CredentialKey == credentialKey && m_cachedToken.TokenValidTime >= DateTimeOffset.UtcNow)
                return m_cachedToken.TokenString;

            var httpreq = new HttpRequestMessage(HttpMethod.Post, "rest/ActiveSTSService/json/IssueEx");
            // Without a realm, the request asks for a bearer token for a built-in relying party.
            // With a realm, it asks for a symmetric-key token scoped to that realm.
            JObject payload = new JObject
            {
                { "AppliesTo", realm == null ? (use_prod)?"https://connect-bts.bentley.com":"https://dev-connect-bts.bentley.com" : realm},
                { "RequestType", "http://schemas.microsoft.com/idfx/requesttype/issue" },
                { "KeyType", (realm == null) ? "http://schemas.microsoft.com/idfx/keytype/bearer" : "http://schemas.microsoft.com/idfx/keytype/symmetric" }
            };

            string json = JsonConvert.SerializeObject(payload);
            httpreq.Content = new StringContent(json, Encoding.UTF8, "application/json");

            var httpclient = new HttpClient();
            // The environment variable overrides the base address, and the relative request path
            // is resolved against whichever address is used.
            httpclient.BaseAddress = new Uri(System.Environment.GetEnvironmentVariable("DALVERIO_IMS_URL") ?? IMSURL);
            string auth = string.Format("{0}:{1}", user, password);
            // Basic authentication header: "user:password" encoded as UTF-8, then base64.
            auth = Convert.ToBase64String(Encoding.UTF8.GetBytes(auth), Base64FormattingOptions.None);
            httpclient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", auth);
            httpclient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            // Blocks on the async call. EnsureSuccessStatusCode throws on a non-success status,
            // and that exception reaches the caller; GetToken catches it and returns empty.
            HttpResponseMessage response = httpclient.SendAsync(httpreq).Result;
            response.EnsureSuccessStatusCode();
            string content = response.Content.ReadAsStringAsync().Result;

            var tok = JObject.Parse(content);
            string token = tok["RequestedSecurityToken"].ToString();
            // The token text is base64-encoded so GetToken can decode it back to XML.
            var bytes = Encoding.UTF8.GetBytes(token);
            var base64 = Convert.ToBase64String(bytes);

            // Expiry is fixed at one hour after receipt; the response is not consulted for it.
            m_cachedToken = new SerializedToken()
            {
                TokenString = base64,
                TokenValidTime = DateTimeOffset.UtcNow + TimeSpan.FromHours(1),
                CredentialKey = credentialKey
            };

            Console.WriteLine("OK.");
            return m_cachedToken.TokenString;
        }

        public static string GetToken(string sUserName, string sPassword)
        {
            // Each step that fails writes to debug and console output and returns an empty string,
            // so callers must test for empty rather than catch.
            try
            {
                m_connectClient = new ConnectClientAPI();
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Can't construct the the ConnectClientAPI");
                Debug.WriteLine(ex.Message);
                Console.WriteLine("Can't construct the the ConnectClientAPI");
                Console.WriteLine(ex.Message);
                return String.Empty;
            }

            try
            {
                // Get BTS url from Configuration server
                m_btsUrl = m_connectClient.GetBuddiUrl("BTSSvc.URL");
                // An empty URL is turned into an exception so the same catch handles it.
                if (String.IsNullOrEmpty(m_btsUrl))
                    throw new Exception("Could not retrieve BTSSvc.URL");
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Can't get PWDM URL");
                Debug.WriteLine(ex.Message);
                Console.WriteLine("Can't get PWDM URL");
                Console.WriteLine(ex.Message);
                return String.Empty;
            }

            try
            {
                // Check connect login status
                if (m_connectClient.IsLoggedIn() != true)
                {
                    System.Console.WriteLine("Not logged in...");

                    // we are probably running from Scheduler (not logged in)
                    // get token with STS service
                    m_serializedToken = GetServiceAccountToken(sUserName, sPassword);

                    if (String.IsNullOrEmpty(m_serializedToken))
                        throw new Exception("Could not retrieve token");
                }
                else
                {
                    // we probably are running as a cmdlet
                    System.Console.WriteLine(String.Format("DefaultUser: {0}", m_connectClient.GetDefaultUsername()));
                    Debug.WriteLine(String.Format("DefaultUser: {0}", m_connectClient.GetDefaultUsername()));

                    m_serializedToken = m_connectClient.GetSerializedDelegateSecurityToken(m_btsUrl);

                    if (String.IsNullOrEmpty(m_serializedToken))
                        throw new Exception("Could not retrieve token");
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Can't get token");
                Debug.WriteLine(ex.Message);
                Console.WriteLine("Can't get token");
                Console.WriteLine(ex.Message);
                return String.Empty;
            }

            // make a SAML from this security token
            try
            {
                object outboundToken = null;
                SecurityTokenHandlerCollection col = SecurityTokenHandlerCollection.CreateDefaultSecurityTokenHandlerCollection();
                // Reverses the base64 step and parses the result as XML. The token it reads is
                // discarded, so this block only validates the string that is returned.
                using (XmlReader xr = XmlReader.Create(new StringReader(Encoding.UTF8.GetString(System.Convert.FromBase64String(m_serializedToken)))))
                    if (col.CanReadToken(xr)) outboundToken = col.ReadToken(xr);
                if (outboundToken == null) throw new Exception("Could not read SAML");
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Can't read token");
                Debug.WriteLine(ex.Message);
                Console.WriteLine("Can't read token");
                Console.WriteLine(ex.Message);
                return String.Empty;
            }

            // Returns the base64 string, not the parsed token.
            return m_serializedToken;
        }
    }
}

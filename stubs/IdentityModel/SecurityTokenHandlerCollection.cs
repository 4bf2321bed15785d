// Stands in for the .NET Framework-only System.IdentityModel.Tokens.SecurityTokenHandlerCollection
// and SecurityToken, with only the members that the callers use (reading a SAML token and its
// expiry). The work is handed on to Microsoft.IdentityModel.Tokens.Saml.
using System;
using System.Linq;
using System.Xml;
using Microsoft.IdentityModel.Tokens.Saml;
using Microsoft.IdentityModel.Tokens.Saml2;

namespace System.IdentityModel.Tokens
{
    /// <summary>
    /// A SAML 1.1 or 2.0 security token that has been read.
    /// </summary>
    public class SecurityToken
    {
        private readonly Microsoft.IdentityModel.Tokens.SecurityToken m_token;

        internal SecurityToken(Microsoft.IdentityModel.Tokens.SecurityToken token)
        {
            m_token = token;
        }

        public DateTime ValidTo => m_token.ValidTo;
    }

    /// <summary>
    /// The default collection holds the SAML 1.1 and SAML 2.0 handlers.
    /// </summary>
    public class SecurityTokenHandlerCollection
    {
        private readonly Microsoft.IdentityModel.Tokens.SecurityTokenHandler[] m_handlers;

        private SecurityTokenHandlerCollection(params Microsoft.IdentityModel.Tokens.SecurityTokenHandler[] handlers)
        {
            m_handlers = handlers;
        }

        public static SecurityTokenHandlerCollection CreateDefaultSecurityTokenHandlerCollection()
        {
            return new SecurityTokenHandlerCollection(new Saml2SecurityTokenHandler(), new SamlSecurityTokenHandler());
        }

        public bool CanReadToken(XmlReader reader)
        {
            return m_handlers.Any(x => x.CanReadToken(reader));
        }

        /// <summary>
        /// Reads with the first handler that recognizes the element under the reader.
        /// </summary>
        public SecurityToken ReadToken(XmlReader reader)
        {
            var handler = m_handlers.FirstOrDefault(x => x.CanReadToken(reader));
            if (handler == null)
            {
                throw new XmlException("No handler can read the token at " + reader.LocalName);
            }
            return new SecurityToken(handler.ReadToken(reader));
        }
    }
}

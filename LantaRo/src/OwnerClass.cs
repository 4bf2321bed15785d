using WSGSharp;

namespace LantaRo
{
    /// <summary>
    /// Owner creation only; attributes are added afterwards through OwnerAttributeClass using the
    /// returned owner's Id.
    /// </summary>
    public class OwnerClass : Class<Owner>
    {
        public OwnerClass(Client client, string className) : base(client, className) {}


        #region Owner
        public Owner Create(string repositoryId, string authenticationToken = null)
        {
            // The empty projection sends no properties, so the server creates a bare owner and fills in its
            // Id.
            return Create(repositoryId, new Owner(), s => new { },
            authenticationToken);
        }
        #endregion

    }
}

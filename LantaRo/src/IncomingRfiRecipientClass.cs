using WSGSharp;

namespace LantaRo
{
	/// <summary>
	/// Provides access to WSG Classes.
	/// </summary>
	/// <remarks>
	/// <para> The schema description can be found here: 
	/// <see cref="IIncomingRfiRecipientClass" />.
	/// </para>
	/// </remarks>
	/// 
    public class IncomingRfiRecipientClass : GetClass<IncomingRfiRecipient>
    {
        /// <summary>
        /// Read-only access: the base is GetClass, so no create or delete helpers are offered here.
        /// </summary>
        public IncomingRfiRecipientClass(Client client, string className) : base(client, className) { }
    }

}

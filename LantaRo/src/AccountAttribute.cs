using WSGSharp;

namespace LantaRo
{
	/// <summary>
	/// An attribute that belongs to an account.
	/// </summary>
	/// 
    public class AccountAttribute : Attribute
    {
		
		#region Relationships

		/// <summary>
		/// Backward end of Acc_Attrs, pointing to the owning account.
		/// </summary>
		[RelatedClass("Acc_Attrs", "Account", Direction.Backward)]
		public Account Account {get; set;}

		#endregion
    }
}

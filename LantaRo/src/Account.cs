using WSGSharp;
// ReSharper disable UnusedAutoPropertyAccessor.Global

namespace LantaRo
{
	/// <summary>
	/// The core class for account.
	/// </summary>
	/// <remarks>
	/// <para> The schema description can be found here: 
	/// <see cref="IAccountClass" />.
	/// A sample ECJSON schema file can be found here: <see cref="_Schemas.BtsModelV1"/>.
	/// </para>
	/// </remarks>
	/// 
    public class Account : BtsEntity
    {
		
		#region Simple Properties

		public string Email {get; set;}

		public string Name {get; set;}

		public string Surname {get; set;}

		public bool IsTechnical {get; set;}

		public bool IsDeleted {get; set;}

		#endregion
		
		#region Relationships

		/// <summary>
		/// Backward side of Own_Accs; an account may have no owner, see AccountClass.Create.
		/// </summary>
		[RelatedClass("Own_Accs", "Owner", Direction.Backward)]
		public Owner Owner {get; set;}

		[RelatedClass("Acc_ProjParts", "ProjParticipant", Direction.Forward)]
		public ProjectParticipant[] ProjectParticipants {get; set;}

		/// <summary>
		/// Forward side of Acc_Attrs; AccountAttribute.Account is the matching backward end.
		/// </summary>
		[RelatedClass("Acc_Attrs", "Attr", Direction.Forward)]
		public AccountAttribute[] Attributes {get; set;}

		#endregion
    }
}

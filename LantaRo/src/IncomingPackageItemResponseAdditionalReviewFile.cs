using System.Net.Http;
using WSGSharp;
using Microsoft.WindowsAzure.Storage.Blob;
using BRIRIBEX.Audit;
using BRIRIBEX.Model.Enum;
using Newtonsoft.Json;
using Microsoft.WindowsAzure.Storage;
namespace LantaRo
{
	public class IncomingPackageItemResponseAdditionalReviewFile : BtsEntity
	{
		/// <summary>
		/// Links one attached file record to its additional review; the review and the file are
		/// each the source of their relationship, so both links are Backward.
		/// </summary>
		[RelatedClass("IPItemRespAdvsResp_IPItemRespAdvsRespFiles", "IPItemRespAdvsResp", Direction.Backward)]
		public IncomingPackageItemResponseAdditionalReview    AdditionalReview {get;set;}
		[RelatedClass("File_IPItemRespAdvsRespFiles", "File", Direction.Backward)]
		public File    File {get;set;}
	}

	/// <summary>
	/// Read-only access: these link records cannot be created or deleted through this class.
	/// </summary>
	public class IncomingPackageItemResponseAdditionalReviewFileClass : GetClass<IncomingPackageItemResponseAdditionalReviewFile>
	{
		public IncomingPackageItemResponseAdditionalReviewFileClass(Client client, string className) : base(client, className)
		{
		}
	}
}

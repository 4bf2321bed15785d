/*
 * Holds one additional review of an incoming package item response: its due date, reminder day
 * count, comment, commit date and change and deletion flags. Backward links reach the response,
 * the recipient and the chosen response type, and a forward link reaches the attached files. The
 * companion class derives from GetDeleteClass and adds no members of its own.
 */
using System;
using System.Net.Http;
using WSGSharp;
using Microsoft.WindowsAzure.Storage.Blob;
using BRIRIBEX.Audit;
using BRIRIBEX.Model.Enum;
using Newtonsoft.Json;


namespace LantaRo
{
	public class IncomingPackageItemResponseAdditionalReview : BtsEntity
	{
		public DateTime           ResponseDueDate                   {get;set;}
		public int                ResponseDueReminderDaysCount      {get;set;}
		public string             Comment                           {get;set;}
		public DateTime?          CommitedDate                      {get;set;}
		/// <summary>
		/// Nullable, so besides true and false it can carry no value at all.
		/// </summary>
		public bool?              IsChangedAfterIncludeInResponse   {get;set;}
		public bool               IsDeleted                         {get;set;}

		/// <summary>
		/// Each RelatedClass names a relationship and its related class; Backward means this entity
		/// sits at the target end of the link, the related class at its source.
		/// </summary>
		[RelatedClass("IPItemResp_IPItemRespAdvsResps", "IPItemResp", Direction.Backward)]
		public IncomingPackageItemResponse    IncomingPackageItemResponse {get;set;}
		[RelatedClass("IPRecip_IPItemRespAdvsResps", "IPRecip", Direction.Backward)]
		public IncomingPackageRecipient    Recipient                 {get;set;}
		[RelatedClass("IPResp_IPItemRespAdvsResps", "IPResp", Direction.Backward)]
		public IncomingPackagePossibleItemResponse    ResponseType {get;set;}
		/// <summary>
		/// Uses the same relationship name as the Backward AdditionalReview link in the review file
		/// entity, which is the other end of this link.
		/// </summary>
		[RelatedClass("IPItemRespAdvsResp_IPItemRespAdvsRespFiles", "IPItemRespAdvsRespFile", Direction.Forward, false)]
		public IncomingPackageItemResponseAdditionalReviewFile[]    Files {get;set;}
	}

	/// <summary>
	/// Only passes the client and class name to its base class.
	/// </summary>
	public class IncomingPackageItemResponseAdditionalReviewClass : GetDeleteClass<IncomingPackageItemResponseAdditionalReview>
	{
		public IncomingPackageItemResponseAdditionalReviewClass(Client client, string className) : base(client, className)
		{
		}
	}
}

/*
 * Records one package tied to an incoming RFI question answer, storing the package's id, type and
 * whether it is incoming, with a Backward link to the answer. The companion class derives from
 * GetClass and adds no members.
 */
using System;
using System.Net.Http;
using WSGSharp;
using Microsoft.WindowsAzure.Storage.Blob;
using BRIRIBEX.Audit;
using BRIRIBEX.Model.Enum;
using Newtonsoft.Json;
using Microsoft.WindowsAzure.Storage;
namespace LantaRo
{
	public class IncomingRfiQuestionAnswerRelatedPackage : BtsEntity
	{
		public Guid        PackageId        {get;set;}
		/// <summary>
		/// Tells whether PackageId refers to an incoming package or not.
		/// </summary>
		public bool        IsIncomingPackage{get;set;}
		public PackageType Type             {get;set;}

		[RelatedClass("IncRFIQstnAnswr_IncRFIQstnAnswrRltdPckgs", "IncRFIQstnAnswr", Direction.Backward)]
		public IncomingRFIQuestionAnswer    Answer                     {get;set;}
	}

	public class IncomingRfiQuestionAnswerRelatedPackageClass : GetClass<IncomingRfiQuestionAnswerRelatedPackage>
	{
		public IncomingRfiQuestionAnswerRelatedPackageClass(Client client, string className) : base(client, className)
		{
		}
	}
}

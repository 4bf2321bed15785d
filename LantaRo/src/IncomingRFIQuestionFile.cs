/*
 * Joins one file record to one incoming RFI question through two Backward relationships. The
 * companion class derives from GetClass and only passes the client and class name to it.
 */
using System.Net.Http;
using WSGSharp;
using Microsoft.WindowsAzure.Storage.Blob;
using BRIRIBEX.Audit;
using BRIRIBEX.Model.Enum;
using Newtonsoft.Json;
using Microsoft.WindowsAzure.Storage;
namespace LantaRo
{
	public class IncomingRFIQuestionFile : BtsEntity
	{
		[RelatedClass("File_IncRFIQstnFls", "File", Direction.Backward)]
		public File    File                      {get;set;}
		[RelatedClass("IncRfiQstn_IncRFIQstnFls", "IncRfiQstn", Direction.Backward)]
		public IncomingRFIQuestion Question {get;set;}
	}

	public class IncomingRfiQuestionFileClass : GetClass<IncomingRFIQuestionFile>
	{
		public IncomingRfiQuestionFileClass(Client client, string className) : base(client, className)
		{
		}
	}
}

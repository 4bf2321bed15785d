/*
 * Describes a stored file record and its links to other records. A File entity holds the file's
 * name, URL, type, size, revision and source kind, and links forward to its bindings and to
 * incoming and outgoing response file records. FileClass builds the same File object two ways:
 * CreateRequest returns a request message from the client, while Create passes it to the base
 * class Create with an optional authentication token. Both send only the fields in their
 * projection lambda, so ThumbnailUrl is never set through them.
 */
using System;
using WSGSharp;
using BRIRIBEX.Model.Enum;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Newtonsoft.Json;

namespace LantaRo
{
	public class File : BtsEntity
	{
		public string         Name         {get;set;}
		public string         Url          {get;set;}
		public FileType?      Type         {get;set;}
		public long           Size         {get;set;}
		public int?           Revision     {get;set;}
		public FileSourceType SourceType   {get;set;}
		public string         ThumbnailUrl { get; set; }

		[RelatedClass("File_BF", "BF", Direction.Forward, false)]
		public FileBinding[]                      Bindings                       {get;set;}
		/// <summary>
		/// Links from the file to the response file records that use it.
		/// </summary>
		[RelatedClass("File_IPItemRespFile", "IPItemRespFile", Direction.Forward, false)]
		public IncomingPackageItemResponseFile[]  IncomingPackageItemResponseFiles{get;set;}
		/// <summary>
		/// Forward link from the file to the outgoing response file records, mirroring the incoming
		/// link above.
		/// </summary>
		[RelatedClass("File_OPItemRespFile", "OPItemRespFl", Direction.Forward, false)]
		public OutgoingPackageItemResponseFile[]  OutgoingPackageItemResponseFiles{get;set;}
	}

	public class FileClass : CreateGetDeleteClass<File >
	{
		public FileClass(Client client, string className) : base(client, className)
		{
		}

		/// <summary>
		/// Revision and type default to null when the caller omits them.
		/// </summary>
		public WSGSharp.ICreateRequestMessage<File > CreateRequest(string repositoryId, string url, string name, long size, FileSourceType sourceType, int? revision = null, FileType? type = null)
		{
			return m_client.CreateRequest(new File
				{
					Name       = name,
					Url        = url,
					Type       = type,
					Size       = size,
					SourceType = sourceType,
					Revision   = revision
				},
				(x) => new { x.Name, x.Url, x.Type, x.Size, x.Revision, x.SourceType },
				repositoryId, true);
		}

		/// <summary>
		/// When authenticationToken is omitted, null is passed through to the base Create.
		/// </summary>
		public File  Create(string repositoryId, string url, string name, long size, FileSourceType sourceType, int? revision = null, FileType? type = null, string authenticationToken = null)
		{
			return Create(repositoryId, new File
				{
					Name       = name,
					Url        = url,
					Type       = type,
					Size       = size,
					SourceType = sourceType,
					Revision   = revision
				},
				(x) => new { x.Name, x.Url, x.Type, x.Size, x.Revision, x.SourceType },
				authenticationToken);
		}


	}
}

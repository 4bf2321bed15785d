/*
 * Defines the request and response shapes for repository operations: saving drafts, saving
 * responses, checking and setting the DxM, unlocking responses, acknowledging packages and
 * uploading files. Request classes implement IOperationRequest, and their RelatedClass-marked
 * properties carry the related objects and the typed Response that the Client fills in.
 * UploadEndOperationClass is the one class with behaviour. It maps UploadEndIn items into an
 * UploadEndRequest and sends it through the Client, either in one blocking call or as an
 * asynchronous process that is polled. It then maps the returned files to UploadEndOut. UploadPart
 * writes one block of a multipart upload straight to an Azure block blob.
 */
using WSGSharp;
using BRIRIBEX.Model.Enum;
using BRIRIBEX.Audit;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;

namespace LantaRo
{
  public partial class Operations
  {

    public partial class SaveDraftRequest : IOperationRequest
    {
      public Boolean? AutoConsolidateForwardedResponses { get; set; }
      
      [RelatedClass("SaveThisDraft_Resp", "SaveThisDraftResp")]
      public Operations.SaveDraftResponse Response { get; set; }
      
      /// <summary>
      /// Wraps the id in a GuidBox and appends it to FoldersToDelete. Duplicates are not checked,
      /// and the collection must be non-null or the call throws.
      /// </summary>
      public void AddFolderToDelete(Guid id)
      {
        FoldersToDelete.Add(new Operations.GuidBox() { Id = id});
      }
      
      public void AddItemToDelete(Guid id)
      {
        ItemsToDelete.Add(new Operations.GuidBox() { Id = id});
      }

      /// <summary>
      /// Appends a single id. AddRecipientsToDelete below handles a batch.
      /// </summary>
      public void AddRecipientToDelete(Guid id)
      {
        RecipientsToDelete.Add(new Operations.GuidBox() { Id = id });
      }

      /// <summary>
      /// The cast needs RecipientsToDelete to be a List&lt;GuidBox&gt; at runtime, or it throws
      /// InvalidCastException. The ids are enumerated once, and duplicates are kept.
      /// </summary>
      public void AddRecipientsToDelete(IEnumerable<Guid> ids)
      {
        ((List<Operations.GuidBox>)RecipientsToDelete).AddRange(ids.Select(id => new Operations.GuidBox() { Id = id }));
      }

      public void AddAttributeToDelete(Guid id)
      {
        AttributesToDelete.Add(new Operations.GuidBox() { Id = id});
      }
    }

    public class SaveDraftResponse
    {
      public Guid PackageId { get; set; }
    }
    
    private class SaveResponsesOperationResponse
    {
    }
    
    private class SaveResponsesOperation : IOperationRequest
    {
      [RelatedClass("SaveResponses_IP", "IP")]
      public LantaRo.IncomingPackage IncomingPackage { get; set; }
      /// <summary>
      /// Unlike ForwardedResponses, these three collections start as null, so callers must assign
      /// them before adding.
      /// </summary>
      public ICollection<Operations.ResponseChangeSet> ModifiedResponses { get; set; }
      public ICollection<Operations.ResponseChangeSet> AddedAttachments { get; set; }
      public ICollection<Operations.ResponseChangeSet> RemovedAttachments { get; set; }
      /// <summary>
      /// Starts as an empty list, so commitments can be added without a null check.
      /// </summary>
      public ICollection<Operations.ForwardedResponseCommitment> ForwardedResponses { get; set; } = new List<Operations.ForwardedResponseCommitment>();
      
      [RelatedClass("SaveResponses_Resp", "SaveResponsesResp")]
      public Operations.SaveResponsesOperationResponse Response { get; set; }
    }
    
    public class ResponseChangeSet
    {
      public Guid Id { get; set; }
      public Guid Attachment { get; set; }
      public Guid ResponseTypeId { get; set; }
      public String Comment { get; set; }
      
    }
    /// <summary>
    /// Groups the responses copied from one forwarded package, each with its own copy date.
    /// </summary>
    public sealed class ForwardedResponseCommitment
    {
      public Guid ForwardedPackageId { get; set; }
      public ICollection<Operations.CopiedResponse> CopiedResponses { get; set; }
    }
    
    public sealed class CopiedResponse
    {
      public Guid Id { get; set; }
      public DateTime CopyDate { get; set; }
    }
    
    private class SetExtractFilesErrorProcessedRequest : IOperationRequest
    {
      [RelatedClass("SetExtractFilesErrorProcessed_OP", "OP")]
      public LantaRo.OutgoingPackage Package { get; set; }
      public String LogErrorId { get; set; }
      
    }

    internal class RespondServiceCommunicatorRequest : IOperationRequest
    {
      public Guid ConversationId { get; set; }
      public ServiceCommunicatorRequestType RequestType { get; set; }
    }

    internal class RespondServiceCommunicatorResponse
    {
      public ConversationState State { get; set; }
    }
    
    private class CheckDxMRequest : IOperationRequest
    {
      public Guid DxMatrixId { get; set; }
      public Boolean IsNotificationRequired { get; set; }
      
      [RelatedClass("CheckProjectDxM_Resp", "CheckProjectDxMResp")]
      public Operations.CheckDxMResponse Response { get; set; }
    }
    
    private class CheckDxMResponse
    {
      /// <summary>
      /// All four lists are created here, so callers can add issues without null checks. Success
      /// keeps its default of false until it is set.
      /// </summary>
      public CheckDxMResponse()
      {
        NotExistingParticipants = new List<StringBox>();
        NotExistingAttributes = new List<StringBox>();
        NotExistingPurposes = new List<StringBox>();
        InvalidResponseTypes = new List<InvalidResponseType>();
      }

      public Boolean Success { get; set; }
      public ICollection<Operations.CheckDxMResponse.StringBox> NotExistingParticipants { get; set; }
      public ICollection<Operations.CheckDxMResponse.StringBox> NotExistingAttributes { get; set; }
      public ICollection<Operations.CheckDxMResponse.StringBox> NotExistingPurposes { get; set; }
      public ICollection<Operations.InvalidResponseType> InvalidResponseTypes { get; set; }

      /// <summary>
      /// A separate type from SetDxMResponse.StringBox, so instances of one cannot go into the
      /// other's collections.
      /// </summary>
      public class StringBox
      {
        public String Value { get; set; }
      }
    }

    public class InvalidResponseType
    {
      public String PurposeName { get; set; }
      public String RowName { get; set; }
      public String ResponseType { get; set; }
    }

    private class SetDxMRequest : IOperationRequest
    {
      public Guid ProjectId { get; set; }
      public Guid FileId { get; set; }
      public Boolean Validate { get; set; }
      
      [RelatedClass("SetProjectDxM_Resp", "SetProjectDxMResp")]
      public Operations.SetDxMResponse Response { get; set; }
    }
    
    private class SetDxMResponse
    {
      /// <summary>
      /// Creates every issue list up front. An empty list means no issue of that kind was reported.
      /// </summary>
      public SetDxMResponse()
      {
        NotExistingParticipants = new List<StringBox>();
        NotExistingAttributes = new List<StringBox>();
        NotExistingPurposes = new List<StringBox>();
        InvalidCells = new List<StringBox>();
        CriticalIssues = new List<StringBox>();
      }

      public Guid DxMatrixId { get; set; }
      public ICollection<Operations.SetDxMResponse.StringBox> NotExistingParticipants { get; set; }
      public ICollection<Operations.SetDxMResponse.StringBox> NotExistingAttributes { get; set; }
      public ICollection<Operations.SetDxMResponse.StringBox> NotExistingPurposes { get; set; }
      public ICollection<Operations.SetDxMResponse.StringBox> InvalidCells { get; set; }
      public ICollection<Operations.SetDxMResponse.StringBox> CriticalIssues { get; set; }

      public class StringBox
      {
        public String Value { get; set; }
      }
    }
    private class UnlockResponsesOperationResponse
    {
      [RelatedClass("UnlockResponseResp_OPResp", "OPResp")]
      public OutgoingPackagePossibleItemResponse ResponseType { get; set; }
    }
    
    private class UnlockResponsesOperation : IOperationRequest
    {
      [RelatedClass("UnlockResponse_OP", "OP")]
      public LantaRo.OutgoingPackage Package { get; set; }
      [RelatedClass("UnlockResponse_OPItemResp", "OPItemResp")]
      public LantaRo.OutgoingPackageItemResponse TargetResponse { get; set; }
      
      [RelatedClass("UnlockResponse_Resp", "UnlockResponseResp")]
      public Operations.UnlockResponsesOperationResponse Response { get; set; }
    }
    
    private class DisableServiceRequest
    {
      public Boolean IsDisable { get; set; }
    }

    private class UploadEndRequest : IOperationRequest
    {
      public ICollection<UploadEndRequest.UploadEndRequestInfo> Uploads { get; set; }

      [RelatedClass("UploadEnd_Resp", "UploadEndResp")]
      public Operations.UploadEndResponse Response { get; set; }
      
      public class UploadEndRequestInfo
      {
        public String TransactionId { get; set; }
        public String FileName { get; set; }
      }
    }
    
    private class UploadEndResponse
    {
      public ICollection<UploadEndResponse.UploadEndResponseInfo> NewFiles { get; set; }
      
      public class UploadEndResponseInfo
      {
        public String TransactionId { get; set; }
        public LantaRo.File File { get; set; }
      }
    }
    
    public class UploadEndOperationClass
    {
      /// <summary>
      /// The only state here is the Client. Every method routes through it, so one instance can
      /// serve many calls.
      /// </summary>
      protected Client m_client;
      public UploadEndOperationClass(Client client) { m_client = client; }
      /// <summary>
      /// Blocking path. Create receives the Uploads selector for what to send and the Response
      /// selector for what to read back. NewFiles is mapped one-to-one to UploadEndOut, which keeps
      /// the server's order, so callers should match results by UploadTransactionId rather than by
      /// position.
      /// </summary>
      public IEnumerable<UploadEndOperationClass.UploadEndOut> Execute(String repositoryId, IEnumerable<UploadEndOperationClass.UploadEndIn> input, String authenticationToken = null)
      {
        var request = new Operations.UploadEndRequest() { Uploads = input.Select(x => new Operations.UploadEndRequest.UploadEndRequestInfo() { FileName = x.FileName, TransactionId = x.UploadTransactionId}).ToList()};
        return m_client.Create(request, x => new { x.Uploads }, x => new { x.Response }, repositoryId, authenticationToken, true).Response.NewFiles.Select(x => new UploadEndOut() { File = x.File, UploadTransactionId = x.TransactionId}).ToList();
      }
      /// <summary>
      /// Starts the operation and returns its process id. Pass that id to EndExecute or
      /// TryEndExecute to collect the files.
      /// </summary>
      public Guid BeginExecute(String repositoryId, IEnumerable<UploadEndOperationClass.UploadEndIn> input, String authenticationToken = null)
      {
        var request = new Operations.UploadEndRequest() { Uploads = input.Select(x => new Operations.UploadEndRequest.UploadEndRequestInfo() { FileName = x.FileName, TransactionId = x.UploadTransactionId}).ToList()};
        return m_client.StartOperationAsynchronously(request, x => x.Uploads, repositoryId, authenticationToken);
      }
      public IEnumerable<UploadEndOperationClass.UploadEndOut> EndExecute(Guid processId, TimeSpan polingInterval = default(TimeSpan), String authenticationToken = null)
      {
        // default(TimeSpan) equals TimeSpan.Zero, so an explicit zero interval also becomes one
        // second, which prevents a busy loop.
        if(polingInterval == default(TimeSpan)) polingInterval = TimeSpan.FromMilliseconds(1000);
        IEnumerable<UploadEndOperationClass.UploadEndOut> output;
        // Blocks the calling thread with no upper limit until the process reports completion.
        while(TryEndExecute(processId, out output, authenticationToken)==false)
        {
          System.Threading.Thread.Sleep(polingInterval);
        }
        return output;
      }
      public bool TryEndExecute(Guid processId, out IEnumerable<UploadEndOperationClass.UploadEndOut> output, String authenticationToken = null)
      {
        // Asks once for the state of the process and does not wait.
        var response = m_client.GetAsynchronousOperationResponse<UploadEndRequest, UploadEndResponse>(processId, x => x.Response, authenticationToken);
        // output is null while the process is still running and holds an array of results once it
        // has completed.
        output = response.Completed ? response.OperationRequest.Response.NewFiles.Select(x => new UploadEndOut() { File = x.File, UploadTransactionId = x.TransactionId}).ToArray() : null;
        return response.Completed;
      }
      /// <summary>
      /// Async execution of Upload End operation
      /// </summary>
      public async Task<IEnumerable<UploadEndOperationClass.UploadEndOut>> ExecuteAsync(String repositoryId, IEnumerable<UploadEndOperationClass.UploadEndIn> input, String authenticationToken = null)
      {
        // The poll interval scales with the batch at 5 ms per file, with a floor of 500 ms. For
        // example, 300 files give 1500 ms, while 50 files give 250 ms, which is raised to 500 ms.
        var minTimeoutValue = TimeSpan.FromMilliseconds(500);
        var timeoutValue = TimeSpan.FromMilliseconds(input.Count() * 5);
        timeoutValue = timeoutValue < minTimeoutValue ? minTimeoutValue : timeoutValue;
        // The first wait is ten times the poll interval, so 300 files wait 15 s before the loop
        // starts.
        var timeout = new TimeSpan(timeoutValue.Ticks * 10);

        var request = new Operations.UploadEndRequest() { Uploads = input.Select(x => new Operations.UploadEndRequest.UploadEndRequestInfo() { FileName = x.FileName, TransactionId = x.UploadTransactionId}).ToList()};
        var processId = m_client.StartOperationAsynchronously(request, x => x.Uploads, repositoryId, authenticationToken);
        // ConfigureAwait(false) lets the continuations run without returning to the caller's
        // synchronization context.
        await Task.Delay(timeout).ConfigureAwait(false);

        // The loop has no exit except completion. It waits one more interval before every check,
        // including the first, so the first poll comes after eleven intervals. Each status call
        // itself is synchronous.
        while (true)
        {
          await Task.Delay(timeoutValue).ConfigureAwait(false);
          var response = m_client.GetAsynchronousOperationResponse<UploadEndRequest, UploadEndResponse>(processId, x => x.Response, authenticationToken);
          if (response.Completed)
          {
            return response.OperationRequest.Response.NewFiles.Select(x => new UploadEndOut() { File = x.File, UploadTransactionId = x.TransactionId}).ToArray();
          }
        }
      }
      ///<summary>
      ///Operation parameter
      ///</summary>
      public class UploadEndIn
      {
        public String UploadTransactionId { get; set; }
        public String FileName { get; set; }
      }
      ///<summary>
      ///Operation parameter
      ///</summary>
      public class UploadEndOut
      {
        public String UploadTransactionId { get; set; }
        public LantaRo.File File { get; set; }
      }
    }

    public class UploadStartOut
    {
      public String UploadTransactionId { get; set; }
      public String UploadUri { get; set; }
      /// <summary>
      /// Bytes in one block of a multipart upload.
      /// </summary>
      public Int32 Threshold { get; set; }
      /// <summary>
      /// When UploadStart asked for the transaction.
      /// </summary>
      public DateTime UploadStartTime { get; set; }
      /// <summary>
      /// The blocks the service prepared for a multipart upload, in order.
      /// </summary>
      public IList<UploadPart> Parts { get; set; }
    }

    /// <summary>
    /// One block of a multipart upload, put to the block blob at the part's upload URI.
    /// </summary>
    public class UploadPart
    {
      /// <summary>
      /// Each part is bound to a single blob URI, which it keeps for its whole lifetime.
      /// </summary>
      private readonly CloudBlockBlob m_blob;

      public UploadPart(String uri)
      {
        // Throws at construction if the URI is null or malformed, before any block is sent.
        m_blob = new CloudBlockBlob(new Uri(uri));
      }

      /// <summary>
      /// Stores the bytes as an uncommitted block; the storage log ties the call to the
      /// transaction and its start. UploadEnd commits the blocks.
      /// </summary>
      public Task PutBlock(byte[] block, String blockId, DateTime startTime, String transactionId)
      {
        // Storage needs Base64 block ids of equal length within a blob, so callers should pad
        // blockId to a fixed width. For example, "0001" becomes "MDAwMQ==".
        var blockIdBase64 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(blockId));
        // Wraps the array in a MemoryStream and sends it without a content MD5, access condition
        // or request options. The transaction id goes out as the client request id.
        return m_blob.PutBlockAsync(blockIdBase64, new System.IO.MemoryStream(block), null, null, null, new OperationContext { StartTime = startTime, ClientRequestID = transactionId });
      }
    }
    
    private class UploadStartRequest : IOperationRequest
    {
      [RelatedClass("UploadStart_Resp", "UploadStartResp")]
      public Operations.UploadStartResponse Response { get; set; }
      public Int32 FilesCount { get; set; }
      public Int64? UploadTimeSpan { get; set; }
    }
    
    private class UploadStartResponse
    {
      /// <summary>
      /// Holds one entry per transaction that UploadStart prepared.
      /// </summary>
      public ICollection<UploadStartResponse.UploadStartResponsePart> Transactions { get; set; }
      
      public class UploadStartResponsePart
      {
        public String TransactionId { get; set; }
        public String Uri { get; set; }
        /// <summary>
        /// Carries the block size in bytes that UploadStartOut.Threshold exposes to callers.
        /// </summary>
        public Int32 Threshold { get; set; }
        /// <summary>
        /// Upload URIs of the blocks of a multipart upload; none for a single upload.
        /// </summary>
        public ICollection<String> Parts { get; set; } = new List<String>();
      }
    }
    
    private class AcknowledgeIncomingPackageRequest : IOperationRequest
    {
      [RelatedClass("AcknowledgeIncomingPackage_IP", "IP")]
      public IncomingPackage IncomingPackage { get; set; }
      
    }
    
    private partial class AddAdditionalReviewersRequest : IOperationRequest
    {
      internal const String EcClassName = "AddAdditionalReviewers";
      
    }
  }
}

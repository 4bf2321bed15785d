/*
 * Builds a request for a spreadsheet describing incoming and outgoing packages and sends it
 * through m_client, either as a single call or as a start and end pair. Both entry points build
 * the same GeneratePackagesInfoXlsRequest by wrapping each Guid in a GuidBox and mapping filter
 * strings through ClientFilterToServer. The Start method returns a process id that is later passed
 * to GeneratePackagesInfoXlsEnd. That method reports false until the operation has completed, and
 * then yields the file URL and file name.
 */
namespace LantaRo
  {
  using System;
  using System.Collections.Generic;
  using System.Linq;

  public partial class Operations
    {
    public GeneratePackagesInfoXlsResponse GeneratePackagesInfoXls(IEnumerable<System.Guid> incomingPackages, IEnumerable<System.Guid> outgoingPackages, string incomingPackagesFilter, string outgoingPackagesFilter, System.Guid projectId, string projectRepositoryId, string authenticationToken = null)
      {
      // Null package sequences stay null rather than becoming empty lists. A null filter becomes a
      // null PackagesFilter, and any other string is looked up directly in ClientFilterToServer.
      var request = new GeneratePackagesInfoXlsRequest
        {
        IncomingPackages = incomingPackages == null ? null : incomingPackages.Select(x => new GeneratePackagesInfoXlsRequest.GuidBox { Guid = x }).ToList(),
        OutgoingPackages = outgoingPackages == null ? null : outgoingPackages.Select(x => new GeneratePackagesInfoXlsRequest.GuidBox { Guid = x }).ToList(),
        IncomingPackagesFilter = incomingPackagesFilter == null ? (BRIRIBEX.Model.Enum.PackagesFilter?)null : ClientFilterToServer[incomingPackagesFilter],
        OutgoingPackagesFilter = outgoingPackagesFilter == null ? (BRIRIBEX.Model.Enum.PackagesFilter?)null : ClientFilterToServer[outgoingPackagesFilter]
        };

      // The first lambda lists the four request properties handed to the client, and the second
      // projects FileUrl and FileName out of the reply.
      return m_client.Create(
        request,
        (x) => new
          {
          x.IncomingPackages,
          x.OutgoingPackages,
          x.IncomingPackagesFilter,
          x.OutgoingPackagesFilter,
          },
        (x) => new
          {
          FileUrl = x.Response.FileUrl,
          FileName = x.Response.FileName,
          },
        projectRepositoryId,
        authenticationToken,
        true)
        .Response;
      }

    public System.Guid GeneratePackagesInfoXlsStart(IEnumerable<System.Guid> incomingPackages, IEnumerable<System.Guid> outgoingPackages, string incomingPackagesFilter, string outgoingPackagesFilter, System.Guid projectId, string projectRepositoryId, string authenticationToken = null)
      {
      // This uses the same mapping as the synchronous method, except for the filters: a string
      // that is not a key of ClientFilterToServer, such as a misspelt name, yields null instead of
      // being looked up.
      var request = new GeneratePackagesInfoXlsRequest
        {
        IncomingPackages = incomingPackages == null ? null : incomingPackages.Select(x => new GeneratePackagesInfoXlsRequest.GuidBox { Guid = x }).ToList(),
        OutgoingPackages = outgoingPackages == null ? null : outgoingPackages.Select(x => new GeneratePackagesInfoXlsRequest.GuidBox { Guid = x }).ToList(),
        IncomingPackagesFilter = (incomingPackagesFilter == null || !ClientFilterToServer.ContainsKey(incomingPackagesFilter)) ? (BRIRIBEX.Model.Enum.PackagesFilter?)null : ClientFilterToServer[incomingPackagesFilter],
        OutgoingPackagesFilter = (outgoingPackagesFilter == null || !ClientFilterToServer.ContainsKey(outgoingPackagesFilter)) ? (BRIRIBEX.Model.Enum.PackagesFilter?)null : ClientFilterToServer[outgoingPackagesFilter]
        };


      // The returned process id is the handle that GeneratePackagesInfoXlsEnd needs.
      return m_client.StartOperationAsynchronously(
        request,
        (x) => new
          {
          x.IncomingPackages,
          x.OutgoingPackages,
          x.IncomingPackagesFilter,
          x.OutgoingPackagesFilter,
          },
        projectRepositoryId,
        authenticationToken);
      }

    public bool GeneratePackagesInfoXlsEnd(Guid processId, out string fileUrl, out string fileName, string authenticationToken = null)
      {
      // Out parameters must be assigned on every path, so a false return leaves both values null.
      fileUrl = null;
      fileName = null;
      AsynchronousClientExtensions.AsynchronousOperationResponse<GeneratePackagesInfoXlsRequest> response =
        m_client.GetAsynchronousOperationResponse<GeneratePackagesInfoXlsRequest, GeneratePackagesInfoXlsResponse>(
            processId,
            x => x.Response,
            authenticationToken);

      if (!response.Completed)
        return false;

      // The results are read from the stored request's Response.
      fileUrl = response.OperationRequest.Response.FileUrl;
      fileName = response.OperationRequest.Response.FileName;

      return true;
      }
    }
  }

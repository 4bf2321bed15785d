/*
 * Fetches the draft packages of a project repository, with its project info, through a single
 * m_client call.
 */
namespace LantaRo
  {
  using System;
  using System.Linq;
  using System.Collections.Generic;

  public partial class Operations
    {
    public GetDraftPackageListResponse GetDraftPackageList(string projectRepositoryId, IEnumerable<Guid> draftPackagesIds, BRIRIBEX.Model.Enum.PackageType? listFilterType = default(BRIRIBEX.Model.Enum.PackageType?), string authenticationToken = null)
      {
      // projectRepositoryId is copied into the request and is also passed to Create as the
      // repository argument. A null id sequence stays null rather than becoming an empty list, and
      // a null ListFilterType passes through unchanged.
      var request = new GetDraftPackageListRequest
        {
         ProjectBentleyConnectKey = projectRepositoryId,
         DraftPackagesIds = (draftPackagesIds != null) ? draftPackagesIds.Select(x => new GetDraftPackageListRequest.GuidBox { Guid = x }).ToList() : null,
         ListFilterType = listFilterType
        };


      return m_client.Create(
          request,
          x => new
            {
            x.ProjectBentleyConnectKey,
            x.DraftPackagesIds,
            x.ListFilterType
            },
          x => new
            {
            Packages = x.Response.Packages,
            ProjectInfo = x.Response.ProjectInfo
            },
          projectRepositoryId,
          authenticationToken,
          true)
        .Response;
      }
    }
  }

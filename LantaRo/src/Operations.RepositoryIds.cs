/*
 * Fetches all known project repository ids as one comma-separated string and turns it into a
 * sorted set of Guids.
 */
namespace LantaRo
  {
  using System;
  using System.Collections.Generic;
  using System.Linq;

  public partial class Operations
    {
    public SortedSet<Guid> GetAllExistingProjectRepositoryIds(string authenticationToken = null)
      {
      var request = new GetAllExistingProjectRepositoryIdsRequest();

      var response = m_client.Create(
          request,
          x => new { },
          x => x.Response,
          (string)null,
          authenticationToken,
          true)
          .Response;

      SortedSet<Guid> result = new SortedSet<Guid>();

      // A null or empty string gives an empty set.
      if (string.IsNullOrEmpty(response.Collection.RepositoryIds))
        {
        return result;
        }

      foreach (string id in response.Collection.RepositoryIds.Split(','))
        {
        Guid tempId;

        // Pieces that do not parse are skipped, such as the empty piece after a trailing comma in
        // "a,b,".
        if (!Guid.TryParse(id, out tempId))
          {
          continue;
          }

        // SortedSet.Add also ignores duplicates, so each id ends up in the set once.
        if (!result.Contains(tempId))
          {
          result.Add(tempId);
          }
        }

      return result;
      }
    }
  }

/*
 * Records the ItemResponse entries that were imported into a target path.
 */
using System.Collections.Generic;

namespace BRIRIBEX.Audit
{
    public class ImportResponses
    {
        public IEnumerable<ItemResponse> Responses { get; set; }

        public string TargetPath { get; set; }
    }
}

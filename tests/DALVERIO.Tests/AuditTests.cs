/*
 * Checks that audit data with a known type name becomes its typed class with both lists filled,
 * while the same name in another case comes back as an untyped JSON object.
 */
using System;
using BRIRIBEX.Audit;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DALVERIO.Tests
{
    public class AuditTests
    {
        [Fact]
        public void DeserializeKnownAndUnknownDataType()
        {
            Guid deleted = Guid.NewGuid();
            SaveDraft draft = Assert.IsType<SaveDraft>(AuditDataDeserializer.Deserialize("SaveDraft",
                "{\"ItemsDeleted\":[\"" + deleted + "\"],\"FoldersCreated\":[{}]}"));
            Assert.Equal(deleted, Assert.Single(draft.ItemsDeleted));
            Assert.Single(draft.FoldersCreated);

            JObject untyped = Assert.IsType<JObject>(AuditDataDeserializer.Deserialize("savedraft", "{\"ItemsDeleted\":[]}"));
            Assert.NotNull(untyped["ItemsDeleted"]);
        }
    }
}

/*
 * Tests the WSGSharp Client over HTTP; each test builds a client on a fresh repository name,
 * registers Item and Tag, and signs in through the token service at the same base URL. Cases cover
 * filtered, projected, ordered and paged queries, plain get, create, update and delete, the same
 * operations as one multipart batch, relationships read forward and backward, the mapping of a
 * missing instance to Error, and token renewal. Projections choose which properties are sent or
 * returned, and the assertions show that unprojected properties come back as defaults.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading;
using WSGSharp;
using Xunit;

namespace DALVERIO.Tests
{
    /// <summary>
    /// WSGSharp's jobs through Client against the gateway stand-in; each test works in a
    /// repository of its own and logs on at the stand-in's token service.
    /// </summary>
    [Collection("Services")]
    public class WSGSharpTests
    {
        public class Item
        {
            public Guid Id { get; set; }
            public string Name { get; set; }
            public int Rank { get; set; }

            /// <summary>
            /// Tags is loaded through the Item_Tags relationship toward Tag and is filled only when
            /// it is projected.
            /// </summary>
            [RelatedClass("Item_Tags", "Tag")]
            public Tag[] Tags { get; set; }
        }

        public class Tag
        {
            public Guid Id { get; set; }
            public string Label { get; set; }

            /// <summary>
            /// The same relationship read in the other direction, so a Tag can load the Item that
            /// owns it.
            /// </summary>
            [RelatedClass("Item_Tags", "Item", Direction.Backward)]
            public Item Item { get; set; }
        }

        private readonly ServicesFixture m_services;

        public WSGSharpTests(ServicesFixture services)
        {
            m_services = services;
        }

        private Client NewClient()
        {
            // A random repository name keeps each test's instances apart from those of every other
            // test.
            var client = new Client(m_services.BaseUrl, "Repo--" + Guid.NewGuid().ToString("N"), "TestSchema", 20170303);
            client.RegisterType(typeof(Item), "Item");
            client.RegisterType(typeof(Tag), "Tag");
            // Address and credentials the token service is called with when Token.Base64 is read.
            client.Token.ImsAddress = new Uri(m_services.BaseUrl);
            client.Token.Username = "tester";
            client.Token.Password = "secret";
            return client;
        }

        /// <summary>
        /// Lets the compiler infer an anonymous projection of T.
        /// </summary>
        private static class Fields<T>
        {
            /// <summary>
            /// Returns its argument unchanged; T is fixed by the class, so only the anonymous TExpr
            /// is inferred, since C# cannot name some type arguments and infer the rest.
            /// </summary>
            public static Expression<Func<T, TExpr>> Of<TExpr>(Expression<Func<T, TExpr>> projection)
            {
                return projection;
            }
        }

        private static Item Create(Client client, string name, int rank, params string[] tags)
        {
            var item = new Item { Name = name, Rank = rank, Tags = tags.Select(x => new Tag { Label = x }).ToArray() };
            // Name, Rank and the related Tags go in one request; the returned Item carries the
            // server-assigned Id.
            return client.Create(item, x => new { x.Name, x.Rank, x.Tags }, null, null);
        }

        [Fact]
        public void QueryWithFilterProjectionOrderAndPaging()
        {
            using (var client = NewClient())
            {
                Create(client, "a", 1, "t1");
                Create(client, "b", 2, "t2");
                Create(client, "c", 3, "t3a", "t3b");
                Create(client, "d", 4);
                Create(client, "e", 5);

                // The filter keeps b, c and e, descending rank orders them e, c, b, and skipping 1
                // and taking 2 leaves c, b; Rank is not projected, so it reads 0.
                var items = client.GetAll(Fields<Item>.Of(x => new { x.Name, x.Tags }), x => x.Rank > 1 && x.Name != "d", q => q.OrderByDescending(x => x.Rank), null, 1, 2, null).ToList();

                Assert.Equal(new[] { "c", "b" }, items.Select(x => x.Name));
                Assert.Equal(new[] { "t3a", "t3b" }, items[0].Tags.Select(x => x.Label).OrderBy(x => x));
                Assert.Equal("t2", Assert.Single(items[1].Tags).Label);
                Assert.All(items, x => Assert.Equal(0, x.Rank));
            }
        }

        [Fact]
        public void FilterKeepsBracketsAndQuotedText()
        {
            using (var client = NewClient())
            {
                // The apostrophe and ampersand must survive quoting inside the filter text.
                var name = "o'k & co";
                Create(client, name, 3);
                Create(client, "x", 1);
                Create(client, "y", 2);

                // Sorting by name puts "o'k & co" before "x", since 'o' sorts before 'x'; y is
                // excluded by both sides.
                var items = client.GetAll<Item>(x => (x.Name == name || x.Rank <= 1) && x.Rank != 2, q => q.OrderBy(x => x.Name), null);

                Assert.Equal(new[] { "o'k & co", "x" }, items.Select(x => x.Name));
            }
        }

        [Fact]
        public void GetByIdAndMissingIdGivesNull()
        {
            using (var client = NewClient())
            {
                var created = Create(client, "a", 7);

                Assert.Equal(7, client.Get<Item>(created.Id.ToString(), null, null).Rank);
                // A random Guid matches no instance, and Get returns null rather than throwing.
                Assert.Null(client.Get<Item>(Guid.NewGuid().ToString(), null, null));
            }
        }

        [Fact]
        public void CreateWithRelatedInstances()
        {
            using (var client = NewClient())
            {
                var created = Create(client, "a", 1, "t1", "t2");

                Assert.NotEqual(Guid.Empty, created.Id);
                var read = client.Get(created.Id.ToString(), Fields<Item>.Of(x => new { x.Name, x.Tags }), null, null);
                Assert.Equal("a", read.Name);
                Assert.Equal(new[] { "t1", "t2" }, read.Tags.Select(x => x.Label).OrderBy(x => x));
            }
        }

        [Fact]
        public void RelatedInstanceReadsBackward()
        {
            using (var client = NewClient())
            {
                Create(client, "owner", 1, "t1");
                Create(client, "other", 2, "t2");

                // The filter selects the single tag labelled t1, and projecting Item follows
                // Item_Tags backward to its owner.
                var tag = client.Get(Fields<Tag>.Of(x => new { x.Label, x.Item }), x => x.Label == "t1", null, null);

                Assert.Equal("owner", tag.Item.Name);
            }
        }

        [Fact]
        public void UpdateChangesOnlyWhatIsSent()
        {
            using (var client = NewClient())
            {
                var created = Create(client, "a", 4);

                // Only Name is sent, so the stored Rank stays 4, and the returned instance shows
                // both values.
                var updated = client.Update(created.Id.ToString(), new Item { Name = "renamed" }, x => new { x.Name }, null, null);

                Assert.Equal("renamed", updated.Name);
                Assert.Equal(4, updated.Rank);
                Assert.Equal("renamed", client.Get<Item>(created.Id.ToString(), null, null).Name);
            }
        }

        [Fact]
        public void UpdateOfMissingInstanceThrowsError()
        {
            using (var client = NewClient())
            {
                // errorId carries the server's error identifier for the missing instance.
                var error = Assert.Throws<Error>(() => client.Update(Guid.NewGuid().ToString(), new Item { Name = "x" }, x => new { x.Name }, null, null));

                Assert.Equal("InstanceNotFound", error.errorId);
            }
        }

        [Fact]
        public void Delete()
        {
            using (var client = NewClient())
            {
                var created = Create(client, "a", 1);

                client.Delete<Item>(created.Id.ToString(), null, null);

                Assert.Null(client.Get<Item>(created.Id.ToString(), null, null));
            }
        }

        [Fact]
        public void BatchAnswersEachRequestInOrder()
        {
            using (var client = NewClient())
            {
                var kept = Create(client, "kept", 1);
                var gone = Create(client, "gone", 2);

                // The four requests go in one multipart call, and results come back in request
                // order: the delete yields null, and so does the get of the instance deleted just
                // before it.
                var results = client.ExecuteMultipartRequest(new ICrudRequestMessage[]
                {
                    client.CreateRequest(new Item { Name = "new", Rank = 3 }, x => new { x.Name, x.Rank }, null),
                    client.UpdateRequest(kept.Id.ToString(), new Item { Rank = 10 }, x => new { x.Rank }, null),
                    client.DeleteRequest<Item>(gone.Id.ToString(), null),
                    client.GetRequest<Item>(gone.Id.ToString(), null),
                }, null).ToList();

                Assert.Equal("new", ((Item)results[0]).Name);
                Assert.Equal(10, ((Item)results[1]).Rank);
                Assert.Null(results[2]);
                Assert.Null(results[3]);
                // After the batch, gone is deleted, new has rank 3 and kept has rank 10, so
                // ascending rank gives new, kept.
                Assert.Equal(new[] { "new", "kept" }, client.GetAll<Item>(q => q.OrderBy(x => x.Rank), null).Select(x => x.Name));
            }
        }

        [Fact]
        public void TokenIsRenewedAfterItsExpiry()
        {
            // The lifetime is set on the shared host, so it is restored in finally even when an
            // assertion fails.
            var lifetime = m_services.Host.TokenLifetime;
            m_services.Host.TokenLifetime = TimeSpan.FromSeconds(2);
            try
            {
                using (var client = NewClient())
                {
                    // The value is "Token " followed by base64 markup that contains the user name,
                    // which is why the first six characters are cut off below.
                    var first = client.Token.Base64;

                    Assert.StartsWith("Token ", first);
                    Assert.Contains(">tester<", Encoding.UTF8.GetString(Convert.FromBase64String(first.Substring(6))));
                    // A second read within the lifetime returns the cached token.
                    Assert.Equal(first, client.Token.Base64);
                    // 2.5 seconds outlasts the 2-second lifetime, so the next read fetches a new
                    // token.
                    Thread.Sleep(2500);
                    Assert.NotEqual(first, client.Token.Base64);
                }
                // The header provider obtains a header through the same token service, and its
                // scheme is checked to be Token.
                Assert.Equal("Token", new ImsAuthenticationHeaderValueProvider(new Uri(m_services.BaseUrl), "tester", "secret", new Uri(m_services.BaseUrl)).GetAuthenticationHeaderValueAsync().Result.Scheme);
            }
            finally
            {
                m_services.Host.TokenLifetime = lifetime;
            }
        }

        [Fact]
        public void ClientWithoutCredentialsSendsNoAuthorization()
        {
            // The WSGClient is built without credentials, and the host's rejection message names
            // the missing Authorization header.
            using (var client = new WSGClient(new Uri(m_services.BaseUrl), "2.0", "Repo", "TestSchema"))
                Assert.Contains("no Authorization header", Assert.ThrowsAny<Exception>(() => client.CanAccessRepositoryAsync().GetAwaiter().GetResult()).Message);
        }
    }
}

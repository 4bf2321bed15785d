/*
 * Resolves a repository id to a service host URL and keeps the answer in a named MemoryCache for
 * 24 hours. GetCachedOrProduceServerUrl checks the cache first and throws away entries that have
 * no URL. It then asks Repository.Default.Operations and caches the new result. ProduceServerUrl
 * always asks the service and never caches, and InvalidateServerUrl drops an entry so the next
 * cached lookup asks again.
 */
using System;
using System.Runtime.Caching;

namespace LantaRo.Utilities
{
    public class ServerUrlFactory
    {
        private readonly InfoMemoryCache<CachedProjectInfo> m_memoryCache = new InfoMemoryCache<CachedProjectInfo>("RepositoryUrlCache");

        public Uri GetCachedOrProduceServerUrl(string repositoryId)
        {
            // A null id, and the one literal id, both return null without touching the cache or
            // the service.
            if (repositoryId == null || repositoryId.Equals("BTS--BtsTest"))
            {
                return null;
            }
            // If a cached entry has a URL, it is returned at once. If it has a null URL, it is
            // removed and the method falls through to a fresh lookup.
            if (m_memoryCache.GetCachedValue(repositoryId) != null)
            {
                var value = m_memoryCache.GetCachedValue(repositoryId);
                if (value.ServiceHostUrl != null)
                {
                    return new Uri(value.ServiceHostUrl);
                }
                InvalidateServerUrl(repositoryId);
            }
            var service = Repository.Default.Operations.GetServerlUrlByProject(repositoryId);
            var newValue = new CachedProjectInfo
            {
                RepositoryId = repositoryId,
                ServiceHostUrl = service.ServiceHostUrl
            };
            // The new value is cached even when ServiceHostUrl is null; the check above evicts
            // such an entry on the next call.
            m_memoryCache.SetCacheValue(repositoryId, newValue);
            return new Uri(service.ServiceHostUrl);
        }

        /// <summary>
        /// Skips the cache entirely, and neither reads nor updates it.
        /// </summary>
        public Uri ProduceServerUrl(string repositoryId)
        {
            return new Uri(Repository.Default.Operations.GetServerlUrlByProject(repositoryId).ServiceHostUrl);
        }

        public void InvalidateServerUrl(string repositoryId)
        {
            m_memoryCache.RemoveFromMemoryCache(repositoryId);
        }

        private class CachedProjectInfo
        {
            public string ServiceHostUrl { get; set; }
            public string RepositoryId { get; set; }
        }

        private class InfoMemoryCache<T>
        {
            private readonly MemoryCache m_memoryCache;

            public InfoMemoryCache(string name)
            {
                m_memoryCache = new MemoryCache(name);
            }

            public void SetCacheValue(string key, T value)
            {
                // The entry expires 24 hours after it was set, and reading it does not extend that
                // time.
                m_memoryCache.Set(key, value, DateTimeOffset.UtcNow.AddHours(24));
            }

            public T GetCachedValue(string key)
            {
                // For a missing key, MemoryCache.Get returns null, which casts to null for the
                // reference type used here.
                return (T) m_memoryCache.Get(key);
            }

            public void RemoveFromMemoryCache(string key)
            {
                m_memoryCache.Remove(key);
            }
        }
    }
}

/*
 * A memory cache of artwork shared by every instance (the analysis list keys it by song id, the
 * tag editor by file), so that removing an entry in one place is seen everywhere. Entries that are
 * not used for a while drop out.
 */
using System;
using System.Runtime.Caching;

namespace IxleLia.Services
{
    public class PictureCacheService : IService
    {
        private static readonly MemoryCache Cache = new MemoryCache("Artwork");
        private static readonly TimeSpan SlidingExpiration = TimeSpan.FromMinutes(10);

        public void AddToCache(string key, object picture)
        {
            if (picture == null)
            {
                Cache.Remove(key);
                return;
            }

            Cache.Set(key, picture, new CacheItemPolicy { SlidingExpiration = SlidingExpiration });
        }

        public object GetFromCache(string key)
        {
            return Cache.Get(key);
        }

        public void RemoveFromCache(string key)
        {
            Cache.Remove(key);
        }
    }
}

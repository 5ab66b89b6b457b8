/*
 * Thin cache contract over IMemoryCache. Set adds entries without expiration options, so they stay
 * until they are removed or the memory cache evicts them.
 */
using Microsoft.Extensions.Caching.Memory;

namespace GALREVAN.Framework.Cache;

public interface ICacheService
{
    T? Get<T>(string key);
    void Set<T>(string key, T value);
    void Remove(string key);
}

public class CacheService : ICacheService
{
    private readonly IMemoryCache _memoryCache;

    public CacheService(IMemoryCache memoryCache)
    {
        _memoryCache = memoryCache;
    }

    public T? Get<T>(string key) => _memoryCache.Get<T>(key);

    public void Set<T>(string key, T value) => _memoryCache.Set(key, value);

    public void Remove(string key) => _memoryCache.Remove(key);
}

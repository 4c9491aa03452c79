/*
 * Caches per-URL processing results by storing one shared item under both the resolved URL and the
 * local URL, so a lookup by either form finds the same result. ClearRemoteItemsWithoutLocalPath
 * later drops the entries that are neither files nor have an existing local path.
 */
using System.Collections.Generic;
using System.Linq;
using ContentManager.DataModel;

namespace ZalvaTro.Deploy;

public class HashValueWorkerCache
{
    private IDictionary<DynamicUrl, HashValueWorkerCacheItem> _processedDynamicUrls = new Dictionary<DynamicUrl, HashValueWorkerCacheItem>();
    public void Add(DynamicUrl resolvedUrl, DynamicUrl localUrl, bool isFile, string localPath,
        bool localFileExists, string hashValue)
    {
        var item = new HashValueWorkerCacheItem(isFile, localPath, localFileExists, hashValue);
        // Both keys point to the same item instance, and an existing entry under either key is
        // overwritten rather than rejected.
        _processedDynamicUrls[resolvedUrl] = item;
        _processedDynamicUrls[localUrl] = item;
    }

    public bool TryGetValue(DynamicUrl dynamicUrl, out HashValueWorkerCacheItem foundItem)
    {
        return _processedDynamicUrls.TryGetValue(dynamicUrl, out foundItem);
    }

    public void ClearRemoteItemsWithoutLocalPath()
    {
        // Selects the entries whose item is not a file and whose local path does not exist.
        foreach (var pair in _processedDynamicUrls.Where(x => !x.Value.IsFile && !x.Value.LocalPathExists))
        {
            _processedDynamicUrls.Remove(pair);
        }
    }
}

public class HashValueWorkerCacheItem
{
    public HashValueWorkerCacheItem(bool isFile, string? localPath, bool localPathExists, string? hashValue)
    {
        IsFile = isFile;
        LocalPath = localPath;
        LocalPathExists = localPathExists;
        HashValue = hashValue;
    }

    public bool IsFile { get; }
    public string? LocalPath { get; }

    public bool LocalPathExists { get; }
    public string? HashValue { get; }
}

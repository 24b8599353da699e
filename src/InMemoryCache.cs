using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;

namespace StorePlugin.Stores;

/// <summary>
/// Keeps each value for the given lifetime from when it was added; a value read after that is gone.
/// </summary>
internal class InMemoryCache<TKey, TValue>(TimeSpan lifetime) where TKey : notnull
{
    private readonly ConcurrentDictionary<TKey, (TValue Value, DateTime Expires)> Items = new();

    public void Add(TKey key, TValue value) => Items[key] = (value, DateTime.UtcNow + lifetime);

    public bool TryGetValue(TKey key, [MaybeNullWhen(false)] out TValue value)
    {
        value = default;
        if (!Items.TryGetValue(key, out var item))
            return false;
        if (item.Expires <= DateTime.UtcNow)
        {
            Items.TryRemove(new(key, item));
            return false;
        }
        value = item.Value;
        return true;
    }
}

/*
 * A mutable, serializable key/value struct, with helpers that convert to and from dictionary-style
 * sequences. FromDict is lazy, while ToDict builds a Dictionary at once.
 */
namespace ContentManager.DataModel;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

[Serializable]
public struct SerializableKeyValuePair<TKey, TValue>
{
    private TKey _key;
    private TValue _value;

    public SerializableKeyValuePair(TKey key, TValue value)
    {
        _key = key;
        _value = value;
    }

    public override string ToString()
    {
        var s = new StringBuilder();
        s.Append('[');
        // Parts that hold their default value print as empty. A pair with a null key and a null
        // value renders as "[, ]", and an int pair (0, 5) renders as "[, 5]".
        if (!Equals(Key, default(TKey)))
        {
            s.Append(Key.ToString());
        }
        s.Append(", ");
        if (!Equals(Value, default(TValue)))
        {
            s.Append(Value.ToString());
        }
        s.Append(']');
        return s.ToString();
    }

    public TKey Key
    {
        get { return _key; }
        set { _key = value; }
    }

    public TValue Value
    {
        get { return _value; }
        set { _value = value; }
    }
}

public static class SerializableKeyValuePair
{
    public static SerializableKeyValuePair<TKey, TValue> Create<TKey, TValue>(TKey key, TValue value)
    {
        return new SerializableKeyValuePair<TKey, TValue>(key, value);
    }

    public static IEnumerable<SerializableKeyValuePair<TKey, TValue>> FromDict<TKey, TValue>(IEnumerable<KeyValuePair<TKey, TValue>> dict)
    {
        // Deferred, so each enumeration reads the source again.
        return dict.Select(kv => Create(kv.Key, kv.Value));
    }

    public static Dictionary<TKey, TValue> ToDict<TKey, TValue>(IEnumerable<SerializableKeyValuePair<TKey, TValue>> serializableDict)
    {
        // ToDictionary throws on duplicate keys or on a null key.
        return serializableDict.ToDictionary(kv => kv.Key, kv => kv.Value);
    }
}

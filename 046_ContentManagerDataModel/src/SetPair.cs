/*
 * A base for named values whose equality and hash code depend only on Key. Two pairs with the same
 * key but different values compare equal. StringPair and GuidPair fix the value type.
 */
using System;
using ZalvaTro.Base;

namespace ContentManager.DataModel;

public abstract class SetPair<T>
{
    public SetPair()
        : this(String.Empty, default(T)) { }
    public SetPair(string key, T value)
    {
        this.Key = key;
        this.Value = value;
    }

    public virtual string Key { get; set; }
    public virtual T Value { get; set; }

    public override bool Equals(object obj)
    {
        var result = false;
        var op = obj as SetPair<T>;
        if (op != null)
        {
            // A pair whose Key is null throws here and in GetHashCode. The parameterless
            // constructor uses an empty string instead.
            result = op.Key.Equals(this.Key);
        }
      
        return result;
    }

    public override int GetHashCode()
    {
        return this.Key.GetHashCode();
    }
}

public class StringPair : SetPair<string>
{
    public StringPair() : base() { }
    public StringPair(string key, string value)
        : base(key, value) { }
}

public class GuidPair : SetPair<Guid>
{
    public GuidPair() : base() { }
    public GuidPair(string key, Guid value)
        : base(key, value) { }
}

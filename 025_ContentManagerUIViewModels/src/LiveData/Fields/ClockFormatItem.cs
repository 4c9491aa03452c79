/*
 * Pairs a date format string with its sample display text; equality and hashing use Format alone,
 * and ToString shows Display, falling back to Format.
 */
using ZalvaTro.Base;

namespace ContentManager.UI.ViewModels.LiveData.Fields;
public class ClockFormatItem
{
    public string? Format { get; set; }
    public string? Display { get; set; }

    public override bool Equals(object? obj)
    {
        return obj is ClockFormatItem item &&
            EqualsHelpers.ObjectEquals(Format, item.Format);
    }

    public override int GetHashCode()
    {
        return EqualsHelpers.ObjectGetHashCode(Format);
    }

    public override string ToString()
    {
        return Display ?? Format!;
    }
}

/*
 * Contract exposing an integer floor index and a zone string.
 */
namespace ZalvaTro.Wayfinding;

public interface IGraphKey
{
    int FloorIndex { get; }
    string Zone { get; }
}

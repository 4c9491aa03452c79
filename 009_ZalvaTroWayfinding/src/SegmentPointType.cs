/*
 * Enumerates three point positions: P1, P2, and Between.
 */
namespace ZalvaTro.Wayfinding;

public enum SegmentPointType
{
    P1,
    P2,
    Between
}

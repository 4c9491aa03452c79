/*
 * Internal three-valued direction, with Default as the zero value.
 */
namespace ZalvaTro.Wayfinding;

internal enum BreadcrumbDirection
{
    Default = 0,
    Forward = 1,
    Backward = 2,
}

/*
 * Lists three application kinds, with fixed numeric values, that a log can come from.
 */
namespace ZalvaTro.WebServicesShared
{
    public enum LogSourceApplication
    {
        Service = 0,
        Player = 1,
        Monitor = 2,
    }
}

/*
 * Labels a schema as unsupported, latest or unknown, using the fixed values 0, 1000 and -1.
 */
namespace ZALVATRO.CmCpWebShared
{
    public enum Schema
    {
        Unsupported = 0,
        Latest = 1000,
        Unknown = -1
    }
}

/*
 * Lists database vendors with fixed numeric codes, and the storage kinds: database, filesystem or
 * hosted.
 */
namespace ZALVATRO.CmCpWebShared
{
    public enum Vendor
    {
        Access = 0,
        MsSql = 1,
        MySql = 2,
        PostgreSql = 3,
    }

    public enum StorageType
    {
        Database,
        Filesystem,
        Hosted
    }
}

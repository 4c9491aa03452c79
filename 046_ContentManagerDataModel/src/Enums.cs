/*
 * Defines the storage kinds, database vendors and schema levels that ConnectionInfo infers or
 * defaults, each with an explicit value.
 */
namespace ContentManager.DataModel
{
    public enum StorageType
    {
        Database = 0,
        Filesystem = 1,
        Hosted = 2
    }

    public enum Vendor
    {
        Access = 0,
        MsSql = 1,
        MySql = 2,
        PostgreSql = 3
    }

    public enum Schema
    {
        Latest = 1000,
        Unknown = -1,
        Unsupported = 0,
        Legacy3_4 = 1,
        Legacy3_6 = 2
    }
}

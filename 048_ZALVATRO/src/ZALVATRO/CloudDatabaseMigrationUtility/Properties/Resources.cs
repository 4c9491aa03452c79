// The migration utility's resources (the designer file of its Resources.resx is not in the tree): the window icon
// its forms show, embedded beside this file (a blank placeholder image).
namespace ZALVATRO.CloudDatabaseMigrationUtility.Properties
{
    internal static class Resources
    {
        internal static System.Drawing.Icon DatabaseMigrationUtility =>
            new System.Drawing.Icon(typeof(Resources).Assembly.GetManifestResourceStream(
                "ZALVATRO.CloudDatabaseMigrationUtility.Properties.DatabaseMigrationUtility.ico"));
    }
}

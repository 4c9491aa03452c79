/*
 * Holds flags and version strings that describe a connected repository's schema and service
 * support. ServiceVersion starts at a fixed default, and every other member keeps its type's
 * default until assigned.
 */
namespace ContentManager.DataModel
{
    public class DatabaseInfo
    {
        public DatabaseInfo()
        {
            ServiceVersion = "4.1.0.0";
        }

        public bool ConflictResolutionsSupported { get; set; }

        public Schema ConnectionSchema { get; set; }

        public string DatabaseVersion { get; set; }

        public bool EmptyRepository { get; set; }

        public bool MultipleCompaniesStored { get; set; }

        public string ServiceVersion { get; set; }

        public bool UnsupportedSchema { get; set; }

        public bool UnsupportedService { get; set; }
    }
}

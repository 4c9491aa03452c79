/*
 * Holds a creation date and two version strings describing stored data.
 */
using System;

namespace ContentManager.DataModel
{
    public class SchemaMetadata
    {
        public virtual DateTime CreateDate { get; set; }
        public virtual string SchemaVersion { get; set; }
        public virtual string ContentManagerVersion { get; set; }
    }
}

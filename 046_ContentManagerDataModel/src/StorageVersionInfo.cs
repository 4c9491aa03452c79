/*
 * Holds the global and company version numbers of stored data, plus the last audit entry id and
 * the modification time. A missing version data object reads as version 0. Ordering and equality
 * use only the two version numbers.
 */
using System;

namespace ContentManager.DataModel
{
    public struct StorageVersionInfo : IVersion
    {
        public LogicalVersionData GlobalVersion { get; set; }

        public long GlobalVersionNumber
        {
            get => GlobalVersion?.Version ?? 0;
        }

        public LogicalVersionData CompanyVersion { get; set; }

        public long CompanyVersionNumber
        {
            get => CompanyVersion?.Version ?? 0;
        }

        public long LastAuditEntryId { get; set; }

        public DateTime LastModified { get; set; }

        public bool LessThan(StorageVersionInfo other)
        {
            // True when either number is lower. (5,1) against (4,2) is true, and (4,2) against
            // (5,1) is true as well.
            return (GlobalVersionNumber < other.GlobalVersionNumber) || (CompanyVersionNumber < other.CompanyVersionNumber);
        }

        public override bool Equals(object obj)
        {
            bool result = false;
            if (obj is StorageVersionInfo)
            {
                StorageVersionInfo that = (StorageVersionInfo)obj;
                // LastAuditEntryId and LastModified are ignored, so two values differing only in
                // them are equal. The hash XORs the same two numbers.
                result = (GlobalVersionNumber == that.GlobalVersionNumber)
                    && (CompanyVersionNumber == that.CompanyVersionNumber);
            }
            return result;
        }

        public override int GetHashCode()
        {
            return GlobalVersionNumber.GetHashCode() ^ CompanyVersionNumber.GetHashCode();
        }

        public override string ToString()
        {
            string companyVersion = (CompanyVersion == null) ? "(null)" : CompanyVersion.ToString();
            string globalVersion = (GlobalVersion == null) ? "(null)" : GlobalVersion.ToString();
            return string.Format("{0}, {1}, last auditentry id={2}", globalVersion, companyVersion, LastAuditEntryId);
        }

        /// <summary>
        /// Global 5 and company 1 give "5.1". Missing data gives "0.0".
        /// </summary>
        public string VersionString => GlobalVersionNumber + "." + CompanyVersionNumber;

        public DateTime LastModifiedTime
        {
            // A LastModified value of kind Unspecified is treated as local time when it is
            // converted.
            get => LastModified.ToUniversalTime();
        }
    }
}

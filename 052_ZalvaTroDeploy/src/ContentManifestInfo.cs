/*
 * Keeps a content manifest together with a set of content file names (hash values) and records
 * whether the manifest changed enough to need uploading. EnsureEntryExists adds or updates one
 * entry and sets NeedsUpload when it added or changed something. MergeEntries folds in another
 * manifest and file-name set without touching NeedsUpload. FindMatchingEntry looks up an entry for
 * a resolved location and hash, and rejects it when its hash method doesn't fit the manifest
 * options.
 */
using System;
using System.Collections.Generic;
using ContentManager.DataModel;
using System.Linq;
using ZalvaTro.Base;

namespace ZalvaTro.Deploy
{
    public class ContentManifestInfo
    {
        public ContentManifestInfo()
        {
            Manifest = new ContentManifest();
            ContentFileNames = new HashSet<string>();
        }

        public ContentManifest Manifest { get; }

        private ISet<string> ContentFileNames { get; }

        public bool NeedsUpload { get; private set; }

        public IEnumerable<ContentManifestEntry> Entries => Manifest?.Entries ?? new List<ContentManifestEntry>();

        public void EnsureEntryExists(ContentManifestEntry entry)
        {
            var entryAdded = EnsureEntryExistsCore(entry);
            // OR-assigned so that one change keeps NeedsUpload true through later unchanged
            // entries; nothing in this class resets it.
            NeedsUpload |= entryAdded;
        }

        /// <summary>
        /// Matches on hash value and original location. A new entry is appended and, unless
        /// merging, its hash is recorded as a content file name. An existing entry is overwritten
        /// with Assign. It reports a change only if LastModifiedDate, ETag, OriginalLocation or
        /// RelativeDirs differ, with null dir lists compared as empty.
        /// </summary>
        private bool EnsureEntryExistsCore(ContentManifestEntry entry, bool addContentFileName = true)
        {
            var match = Manifest.FindByHashValueAndLocation(entry.HashValue, entry.OriginalLocation);
            if (match == null)
            {
                Manifest.Entries.Add(entry);
                if (addContentFileName)
                {
                    ContentFileNames.Add(entry.HashValue);
                }

                return true; // an item is being added to the manifest
            }
            else
            {
                var entryChanged = match.LastModifiedDate != entry.LastModifiedDate ||
                    match.ETag != entry.ETag ||
                    !EqualsHelpers.ObjectEquals(match.OriginalLocation, entry.OriginalLocation) ||
                    !EqualsHelpers.ListEquals(match.RelativeDirs ?? Enumerable.Empty<string>(),
                        entry.RelativeDirs ?? Enumerable.Empty<string>());

                match.Assign(entry);
                return entryChanged; // true when a new item is replacing a pre-existing entry
            }
        }

        public void MergeEntries(ContentManifest otherManifest, ISet<string> contentFileNames)
        {
            var entries = otherManifest?.Entries;
            if (entries != null)
            {
                foreach (var entry in entries)
                {
                    // Hashes from merged entries are not added to ContentFileNames; only the names
                    // passed in are added.
                    EnsureEntryExistsCore(entry, false);
                }
            }

            if (contentFileNames != null)
            {
                foreach (var s in contentFileNames)
                {
                    ContentFileNames.Add(s);
                }
            }
        }

        public ContentManifestEntry FindMatchingEntry(DynamicUrl resolvedLocation, ContentManifestOptions manifestOptions, string hashValue)
        {
            ContentManifestEntry match = null;

            if (Manifest != null && resolvedLocation != null)
            {
                match = Entries.FirstOrDefault(x => resolvedLocation.Equals(x.OriginalLocation) && ContentFileNames.Contains(x.HashValue) && hashValue == null || x.HashValue == hashValue);
                if (match != null)
                {
                    // does the content manifest entry's hash method match requirement given manifest options?
                    var isPlayerScanSparse = manifestOptions.ComputeSparseHashValues && match.HashByteCount >= manifestOptions.MaxBytesToHash && !manifestOptions.HasFullHashExtension(match.FileName);
                    // A sparse hash is expected when sparse hashing is on, the entry hashed at
                    // least MaxBytesToHash bytes, and its file name lacks a full-hash extension.
                    // Example: with MaxBytesToHash 1000 and HashByteCount 4096, and no such
                    // extension, an EntireFile entry is rejected and null is returned. With
                    // HashByteCount 500, a Sparse entry is rejected instead.
                    if ((isPlayerScanSparse && match.HashMethod == ContentManifestEntry.HashValueMethod.EntireFile) || (!isPlayerScanSparse && match.HashMethod == ContentManifestEntry.HashValueMethod.Sparse))
                    {
                        match = null;
                    }
                }
            }

            return match;
        }
    }
}

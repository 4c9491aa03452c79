/*
 * Strategy that stores the document on disk. Content counts as present whenever the document has a
 * non-empty local path.
 */
using ContentManager.DataModel;

namespace ZalvaTro.Download.Cache
{
    public class FileStrategy : BaseStrategy
    {
        public FileStrategy()
        {
        }

        public override bool? WantStoreOnDisk => true;
        public override bool HasContent(CachedDocument doc)
        {
            return !string.IsNullOrEmpty(doc.LocalPath);
        }

        public override string ToString()
        {
            return "Cached file";
        }
    }
}

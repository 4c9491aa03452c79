/*
 * Strategy that deserializes the downloaded XML into a Content object kept in memory, never on
 * disk. RefedContent casts the loaded content back to Content.
 */
using System.IO;
using ContentManager.DataModel;
using ContentManager.Util;

namespace ZalvaTro.Download.Cache
{
    public class ContentStrategy : BaseStrategy
    {
        public override bool? WantStoreOnDisk => false;
        public override bool? NewVersionDetected => false;
        
        public override object LoadFromStream(Stream stream, DynamicUrl dynamicUrl)
        {
            return new XmlSerializer<Content>().FromStream(stream);
        }
        
        public Content RefedContent => (Content)Content;
    }
}

/*
 * Writes the direct or flattened children of a scheduled category to a stream. RenderCategory is a
 * fixed sequence: StartCategory, the child walk, then EndCategory. Each emitted child calls
 * StartCategoryContent, writes its name and type, and calls EndCategoryContent. The base hooks do
 * nothing. CategoryXmlRenderer fills them with an XmlWriter that it creates in StartCategory and
 * disposes in EndCategory, so the content hooks only work between those two calls. The XML output
 * is a Contents element holding one Content element per entry, each with ContentName and
 * ContentType children.
 */
using System.IO;
using System.Xml;
using ContentManager.DataModel;

namespace ZalvaTro.Download
{
    public abstract class CategoryRenderer
    {
        protected const string ContentsKey = "Contents";

        protected const string ContentKey = "Content";

        public const string ContentIdKey = "ContentId";

        public const string ContentNameKey = "ContentName";

        private const string ContentTypeKey = "ContentType";

        public bool Flatten { get; set; }

        public void RenderCategory(ScheduledCategory category, Stream stream)
        {
            StartCategory(stream);
            RenderChildren(category, Flatten);
            EndCategory();
        }

        protected virtual void StartCategory(Stream stream)
        {
        }

        protected virtual void EndCategory()
        {
        }
        
        /// <summary>
        /// With flattenInner set, a nested category is not emitted: its children are rendered in
        /// its place, recursively. A tree A{B{x,y},z} therefore yields the entries x, y and z.
        /// Without it, B becomes one entry and x and y are not visited.
        /// </summary>
        void RenderChildren(ScheduledContent category, bool flattenInner)
        {
            foreach (var content in category.ScheduledContents)
            {
                if (flattenInner && content is ScheduledCategory scheduledCategory)
                {
                    RenderChildren(scheduledCategory, true);
                }
                else
                {
                    StartCategoryContent();
                    WritePropertyToCategoryContent(ContentNameKey, content.Content.Name);
                    // Records the runtime class name of the wrapped content object, not a declared
                    // type.
                    WritePropertyToCategoryContent(ContentTypeKey, content.Content.GetType().Name);
                    EndCategoryContent();
                }
            }
        }

        protected virtual void StartCategoryContent()
        {
        }

        protected virtual void WritePropertyToCategoryContent(string key, string value)
        {
        }

        protected virtual void EndCategoryContent()
        {
        }
    }

    class CategoryXmlRenderer : CategoryRenderer
    {
        private XmlWriter _writer;

        protected override void StartCategory(Stream stream)
        {
            // CloseOutput = false keeps the caller's stream open after EndCategory disposes the
            // writer, so the caller can still rewind and read it.
            _writer = XmlWriter.Create(stream, new XmlWriterSettings {CloseOutput = false});
            _writer.WriteStartElement(ContentsKey);
        }

        protected override void StartCategoryContent()
        {
            _writer.WriteStartElement(ContentKey);
        }

        protected override void WritePropertyToCategoryContent(string key, string value)
        {
            _writer.WriteElementString(key, value);
        }

        protected override void EndCategoryContent()
        {
            _writer.WriteEndElement();
            // Flushing after each entry pushes its bytes to the stream as soon as the element is
            // closed.
            _writer.Flush();
        }

        protected override void EndCategory()
        {
            _writer.WriteEndElement();
            _writer.Flush();
            // Clearing the field means each render needs a fresh StartCategory before any content
            // hook can write.
            _writer.Dispose();
            _writer = null;
        }
    }
}

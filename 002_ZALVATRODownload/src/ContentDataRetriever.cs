/*
 * Builds an in-memory stream holding either a variable's value or the data of one named content.
 * The stream format depends on the content's runtime type: category listing, map data, live-data
 * rows, or plain XML serialization. The returned stream is rewound to the start and belongs to the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;

namespace ZalvaTro.Download
{
    /// <summary>
    /// This object retrieves data for a content, where the entire content is sent as a data file to the player. 
    /// </summary>
    public class ContentDataRetriever : ContentDataRetrieverBase
    {
        public ContentDataRetriever(DynamicUrl url, IPlayerContext context, IDownloadService downloadService) : base(url, context, downloadService)
        {
        }

        public Stream Execute()
        {
            // Variables are resolved first, so no content lookup happens for them.
            if (IsVariable)
            {
                return VariableValue();
            }

            Content content = Context.FindContentByName(ContentName);
            if (content == null)
            {
                throw new InvalidOperationException("Content '" + ContentName + "' not found.");
            }

            return ContentValue(content);
        }

        private Stream ContentValue(Content content)
        {
            Stream stream = new MemoryStream();
            try
            {
                // Cases are tested in order and the first match wins. A content that is both a
                // MapContent and an IDataRetrieverProperties is therefore written as map data.
                switch (content)
                {
                    case ContentCategory contentCategory:
                        WriteCategory(contentCategory, stream);
                        break;
                    
                    case MapContent mapContent:
                        WriteMapData(mapContent, stream);
                        break;
                        
                    case IDataRetrieverProperties dataRetriever:
                        WriteLiveData(dataRetriever, stream);
                        break;
                    
                    default:
                        new XmlSerializer<Content>().ToStream(content, stream);
                        break;
                }
            }
            catch
            {
                // Disposing before rethrowing releases the buffer when writing fails, since the
                // caller never receives it.
                stream.Dispose();
                throw;
            }

            // The writers leave the position at the end. Rewinding lets the caller read from the
            // first byte.
            stream.Position = 0;
            return stream;
        }

        private void WriteLiveData(IDataRetrieverProperties elc, Stream stream)
        {
            IEnumerable<Event> rows;
            // The rows are fetched inside the using block, and the retriever is disposed once
            // Execute returns.
            using (var liveDataRetriever = CreateLiveDataRetriever(elc))
            {
                rows = liveDataRetriever.Execute();
            }
            
            LiveDataXmlRenderer renderer = new LiveDataXmlRenderer(Context);
            renderer.RenderRows(rows, GetFieldNames(), stream);
        }
    }
}

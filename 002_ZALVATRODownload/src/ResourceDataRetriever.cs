using System;
using System.Collections.Generic;
using System.IO;
using ContentManager.DataModel;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;

namespace ZalvaTro.Download
{
    /// <summary>
    /// Serves a resource URL (res://Label/rows/Field1,Field2): the host names a resource by its
    /// label, and its rows are written as the same XML document a content URL gives for live
    /// data.
    /// </summary>
    public class ResourceDataRetriever : ContentDataRetrieverBase
    {
        public ResourceDataRetriever(DynamicUrl url, IPlayerContext context, IDownloadService downloadService) : base(url, context, downloadService)
        {
        }

        /// <summary>
        /// The caller owns the returned stream, which starts at position 0. A resource that is not
        /// found throws.
        /// </summary>
        public Stream Execute()
        {
            ResourceDataSource resource = FindResource();

            IEnumerable<Event> rows;
            using (var liveDataRetriever = CreateLiveDataRetriever(resource))
            {
                rows = liveDataRetriever.Execute();
            }

            Stream stream = new MemoryStream();
            try
            {
                new LiveDataXmlRenderer(Context).RenderRows(rows, GetFieldNames(), stream);
            }
            catch
            {
                stream.Dispose();
                throw;
            }
            stream.Position = 0;
            return stream;
        }

        internal ResourceDataSource FindResource()
        {
            ResourceDataSource resource = Context.FindResourceByName(ContentName);
            if (resource == null)
            {
                throw new InvalidOperationException("Resource '" + ContentName + "' not found.");
            }
            return resource;
        }
    }
}

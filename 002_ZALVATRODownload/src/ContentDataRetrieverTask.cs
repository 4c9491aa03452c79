/*
 * Runs a single content request to a stream and completes a task with the result. Variables and
 * most content kinds are written synchronously and the task is completed at once. Live data
 * content instead starts a retriever, and whichever of its `DataUpdated`, `NoData` or `FatalError`
 * events fires first completes the task; after that the retriever is unsubscribed and disposed.
 * Disposing the object early also tears down a retriever that has not reported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Download.LiveData;
using ZalvaTro.Download.Wayfinding;
using static Logging;

namespace ZalvaTro.Download
{
    public class ContentDataRetrieverTask : ContentDataRetrieverBase, IDisposable
    {
        /// <summary>
        /// Completed exactly once per instance. Continuations run asynchronously, so callers
        /// awaiting the task do not run inside the retriever's event handler.
        /// </summary>
        private readonly TaskCompletionSource<Stream> _tcs = new TaskCompletionSource<Stream>(TaskCreationOptions.RunContinuationsAsynchronously);
        private LiveDataRetriever _retriever;
        private bool _isDisposed;

        public ContentDataRetrieverTask(DynamicUrl url, ZalvaTro.Download.Context.IPlayerContext context, IDownloadService downloadService) : base(url, context, downloadService)
        {
        }

        /// <summary>
        /// Intended to be called once: a second call would try to complete the same task source
        /// again. Unknown content throws synchronously rather than through the returned task.
        /// </summary>
        public Task<Stream> ExecuteAsync()
        {
            if (IsVariable)
            {
                Stream value = VariableValue();
                _tcs.SetResult(value);
            }
            else
            {
                var content = Context.FindContentByName(ContentName);
                if (content != null)
                {
                    return ContentValueAsync(content);
                }
                else
                {
                    throw new InvalidOperationException($"Content '{ContentName}' not found.");
                }
            }
            return _tcs.Task;
        }

        private Task<Stream> ContentValueAsync(Content content)
        {
            // Live data content gets no stream, because its stream is built later in an event
            // handler. Every other kind writes into this memory stream.
            var stream= content is IDataRetrieverProperties ?  null: new MemoryStream();
            try
            {
                var category = content as ContentCategory;
                if (category != null)
                {
                    WriteCategory(category, stream);
                }
                else
                {
                    MapContent mc= content as MapContent;
                    if (mc != null)
                    {
                        WriteMapData(mc, stream);
                    }
                    else
                    {
                        var retrieverContent= content as IDataRetrieverProperties;
                        if (retrieverContent!=null)
                        {
                            _retriever = CreateLiveDataRetriever(retrieverContent);
                            _retriever.DataUpdated += Retriever_DataUpdated;
                            _retriever.FatalError += Retriever_FatalError;
                            _retriever.NoData += Retriever_NoData;
                            // Once the retriever starts, the task stays pending until one of the
                            // three event handlers completes it.
                            _retriever.ExecuteAsync();
                        }
                        else
                        {
                            var serializer= new XmlSerializer<Content>();
                            serializer.ToStream(content, stream);
                        }
                    }
                }               
                // A null stream here means the live data path is pending, so the task must not be
                // completed yet.
                if (stream != null)
                {
                    stream.Position = 0;
                    _tcs.SetResult(stream);
                }
            }
            catch (Exception x)
            {
                // The partly written stream is disposed, because the caller will only ever see the
                // exception.
                if (stream != null)
                {
                    stream.Dispose();
                }
                _tcs.SetException(x);        
            }
            return _tcs.Task;
        }


        /// <summary>
        /// Reports an empty data set as a successful result with zero rows, not as a failure.
        /// </summary>
        private void Retriever_NoData(object sender, EventArgs e)
        {
            var stream = GenerateDataStream(new List<ContentManager.DataModel.Event>());
            _tcs.SetResult(stream);
            DisposeRetriever();
        }

        private void Retriever_FatalError(object sender, ContentManager.Util.RuntimeErrorEventArgs e)
        {
            _tcs.SetException(e.RuntimeError.Exception);
            DisposeRetriever();
        }

        /// <summary>
        /// Completion uses `SetResult` for success but `TrySetException` on failure, so a rendering
        /// error never throws out of the event handler. The retriever is released in both cases.
        /// </summary>
        private void Retriever_DataUpdated(object sender, ZalvaTro.Download.LiveData.LiveDataEventArgs e)
        {
            try
            {
                var stream = GenerateDataStream(e.Data);
                _tcs.SetResult(stream);
            }
            catch (Exception x)
            {
                _tcs.TrySetException(x);
            }
            DisposeRetriever();
        }

        /// <summary>
        /// Field names come from the URL path again, so a "rows/A,B" request limits output to those
        /// fields. Null data is rendered as an empty row set.
        /// </summary>
        private Stream GenerateDataStream(IEnumerable<global::ContentManager.DataModel.Event> data)
        {
            Stream stream = new MemoryStream();
            if (data == null)
            {
                data = new List<global::ContentManager.DataModel.Event>();
            }
            LiveDataXmlRenderer renderer = new LiveDataXmlRenderer(this.Context);
            renderer.RenderRows(data, GetFieldNames(), stream);

            stream.Position = 0;
            return stream;
        }

        #region IDisposable
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        /// <summary>
        /// The same path runs from `Dispose()` and from the finalizer. It only releases the
        /// retriever; it does not complete a pending task.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            _isDisposed = true;
            DisposeRetriever();
        }

        /// <summary>
        /// Unsubscribing before disposing stops later retriever events from reaching this object.
        /// Clearing the field makes repeated calls harmless.
        /// </summary>
        private void DisposeRetriever()
        {
            if (_retriever != null)
            {
                _retriever.DataUpdated -= Retriever_DataUpdated;
                _retriever.FatalError -= Retriever_FatalError;
                _retriever.NoData -= Retriever_NoData;
                _retriever.Dispose();
                _retriever = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~ContentDataRetrieverTask()
        {
            Dispose(false);
        }
        #endregion
    }

}

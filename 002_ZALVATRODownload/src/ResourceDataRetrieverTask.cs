using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;

namespace ZalvaTro.Download
{
    /// <summary>
    /// Serves one resource URL as a task: the resource's live data retriever runs asynchronously
    /// and its first answer (rows, no data or an error) completes the task. Dispose it so the
    /// retriever does not keep its event handlers.
    /// </summary>
    public class ResourceDataRetrieverTask : ContentDataRetrieverBase, IDisposable
    {
        private readonly TaskCompletionSource<Stream> _tcs = new TaskCompletionSource<Stream>(TaskCreationOptions.RunContinuationsAsynchronously);
        private LiveDataRetriever _retriever;
        private bool _isDisposed;

        public ResourceDataRetrieverTask(DynamicUrl url, IPlayerContext context, IDownloadService downloadService) : base(url, context, downloadService)
        {
        }

        /// <summary>
        /// A resource that is not found throws here rather than through the task.
        /// </summary>
        public Task<Stream> ExecuteAsync()
        {
            ResourceDataSource resource = Context.FindResourceByName(ContentName);
            if (resource == null)
            {
                throw new InvalidOperationException($"Resource '{ContentName}' not found.");
            }

            try
            {
                _retriever = CreateLiveDataRetriever(resource);
                _retriever.DataUpdated += Retriever_DataUpdated;
                _retriever.FatalError += Retriever_FatalError;
                _retriever.NoData += Retriever_NoData;
                _retriever.ExecuteAsync();
            }
            catch (Exception x)
            {
                DisposeRetriever();
                _tcs.TrySetException(x);
            }
            return _tcs.Task;
        }

        private void Retriever_NoData(object sender, EventArgs e)
        {
            _tcs.TrySetResult(GenerateDataStream(new List<Event>()));
            DisposeRetriever();
        }

        private void Retriever_FatalError(object sender, RuntimeErrorEventArgs e)
        {
            _tcs.TrySetException(e.RuntimeError.Exception);
            DisposeRetriever();
        }

        private void Retriever_DataUpdated(object sender, LiveDataEventArgs e)
        {
            _tcs.TrySetResult(GenerateDataStream(e.Data));
            DisposeRetriever();
        }

        private Stream GenerateDataStream(IEnumerable<Event> data)
        {
            Stream stream = new MemoryStream();
            new LiveDataXmlRenderer(Context).RenderRows(data ?? new List<Event>(), GetFieldNames(), stream);
            stream.Position = 0;
            return stream;
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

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
            _isDisposed = true;
            DisposeRetriever();
            GC.SuppressFinalize(this);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using ContentManager.DataModel;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using static Logging;

namespace ZalvaTro.Download
{
    /// <summary>
    /// Reads the rows of every resource a context has, for a ResourcesNeeded handler: each resource
    /// becomes one table, in the context's order, which is the priority order. A resource whose
    /// data cannot be read gives an empty table, so the others still count.
    /// </summary>
    public class ResourceVariableRetriever : IDisposable
    {
        private readonly IPlayerContext _context;
        private readonly ILiveDataRetrieverFactory _retrieverFactory;
        private readonly List<LiveDataRetriever> _retrievers = new List<LiveDataRetriever>();
        private bool _isDisposed;

        public ResourceVariableRetriever(IPlayerContext context, ILiveDataRetrieverFactory retrieverFactory)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
            _retrieverFactory = retrieverFactory ?? throw new ArgumentNullException(nameof(retrieverFactory));
        }

        public IEnumerable<IEnumerable<Event>> Retrieve()
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException(nameof(ResourceVariableRetriever));
            }

            var tables = new List<IEnumerable<Event>>();
            foreach (ResourceDataSource resource in _context.Resources ?? Enumerable.Empty<ResourceDataSource>())
            {
                List<Event> rows;
                try
                {
                    LiveDataRetriever retriever = _retrieverFactory.CreateLiveDataRetriever(resource, _context, null);
                    _retrievers.Add(retriever);
                    rows = retriever.Execute()?.ToList() ?? new List<Event>();
                }
                catch (Exception ex)
                {
                    Logger.Warn("Unable to retrieve the resource \"" + resource.Label + "\".", ex);
                    rows = new List<Event>();
                }
                tables.Add(rows);
            }
            return tables;
        }

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }
            _isDisposed = true;
            foreach (LiveDataRetriever retriever in _retrievers)
            {
                retriever.Dispose();
            }
            _retrievers.Clear();
        }
    }
}

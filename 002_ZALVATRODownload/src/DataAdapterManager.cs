/*
 * Keeps named data adapters, with names compared case-insensitively, and makes sure each is
 * started once when first created and shut down when cleared. A lock guards the dictionary and the
 * disposed flag. After `Dispose`, lookups return null, and every adapter held at that point is
 * shut down outside the lock.
 */
using static Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalvaTro.Download
{
    public class DataAdapterManager : IDisposable
    {
        readonly object _lock = new object();
        readonly Dictionary<string, IDataAdapter> _adapters = new Dictionary<string, IDataAdapter>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Both `create` and `Start` run while the lock is held, so slow creation blocks other
        /// callers. Asking again for an existing name logs an error but returns the existing
        /// adapter without starting it again. A null from `create` throws and nothing is stored.
        /// </summary>
        public IDataAdapter GetOrCreateAdapter(string adapterName, Func<IDataAdapter> create)
        {
            if (create == null)
            {
                throw new ArgumentNullException("create");
            }
            IDataAdapter adapter;
            lock (_lock)
            {
                if (IsDisposed)
                {
                    return null;
                }
                bool justCreated;
                if (_adapters.TryGetValue(adapterName, out adapter))
                {
                    Logger.Error("Cannot add adapter " + adapterName + ". An adapter already exists with that name. Using existing.");
                    justCreated = false;
                }
                else
                {
                    justCreated = true;
                    adapter = create();
                    _adapters[adapterName] = adapter ?? throw new ArgumentException("DataAdapterManager.GetOrCreateAdapter: Creation function returned null.");
                }
                if(justCreated)
                {
                    adapter.Start();
                }
            }
            return adapter;
        }

        bool IsDisposed { get; set; }

        public  void Dispose()
        {
            lock (_lock)
            {
                if (IsDisposed)
                {
                    // Don't try to dispose multiple times.
                    return;
                }
                IsDisposed = true; // Mark as disposed inside the lock.
            }
            Clear();
        }

        /// <summary>
        /// The adapters are copied and removed under the lock, then shut down outside it. An
        /// adapter whose shutdown throws is logged, and the rest are still shut down.
        /// </summary>
        public void Clear()
        {
            IEnumerable<IDataAdapter> toClear;
            lock (_lock)
            {
                toClear = _adapters.Values.ToList();
                _adapters.Clear();
            }
            foreach (var adapter in toClear)
            {
                try
                {
                    adapter.ShutDown();
                }
                catch (Exception x)
                {
                    Logger.Error($"{nameof(DataAdapterManager)}: error shutting down data adapter {adapter}", x);
                }
            }
        }
    }
}

/*
 * Keeps a process-wide list of services that can supply an initial permanent local copy for a URL,
 * and asks them in registration order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContentManager.DataModel;
using ZalvaTro.Download.Cache;
using static Logging;

namespace ZALVATRO.PlayerCache
{
    public interface IInitialLocalCopyService
    {
        InitialLocalCopyInfo FindInitialPermanentLocalCopy(DynamicUrl url);
    }

    public static class InitialLocalCopyRegistrar
    {
        public static readonly object _lock = new object();
        public static readonly List<IInitialLocalCopyService> _services = new List<IInitialLocalCopyService>();

        private static IEnumerable<IInitialLocalCopyService> Services
        {
            get
            {
                lock (_lock)
                {
                    // Returns a snapshot, so lookups call the services outside the lock and
                    // registration can change meanwhile.
                    return _services.ToList();
                }
            }
        }

        public static void Register(IInitialLocalCopyService service)
        {
            if (service == null)
                throw new ArgumentNullException("service");
            lock (_lock)
            {
                // Duplicates are ignored, so a service registered twice needs only one Unregister.
                if (!_services.Contains(service))
                    _services.Add(service);
            }
        }

        public static void Unregister(IInitialLocalCopyService service)
        {
            if (service == null)
                throw new ArgumentNullException("service");
            lock (_lock)
            {
                _services.Remove(service);
            }
        }

        internal static InitialLocalCopyInfo FindInitialPermanentLocalCopy(DynamicUrl url)
        {
            InitialLocalCopyInfo info = null;
            // The first non-null answer wins. A service that throws is logged and the next one is
            // asked, and info is still null at that point. With no services registered the result
            // is null.
            foreach (IInitialLocalCopyService service in Services)
            {
                try
                {
                    info = service.FindInitialPermanentLocalCopy(url);
                }
                catch (Exception e)
                {
                    Logger.Error(nameof(InitialLocalCopyRegistrar) + ": service of type " +
                                 service.GetType() + " had" + 
                                 " error finding initial permanent local copy.", e);
                }
                if (info != null)
                    break;
            }
            return info;
        }

    }
}

using System;
using System.Collections.Generic;
using System.Linq;

namespace ContentManager.UI.ViewModels.Preview;

public static class PreviewControllerServiceHost
{
#region Fields

    /// <summary>
    /// Guards both lists; Current is not under this lock.
    /// </summary>
    private static readonly object Lock = new();

    /// <summary>
    /// Only contains services that can currently create instances.
    /// </summary>
    private static readonly List<IPreviewControllerService> _availableServices = new();

    /// <summary>
    /// All services that have been added.
    /// </summary>
    private static readonly List<IPreviewControllerService> _services = new();

#endregion

#region Properties

    public static IPreviewControllerService? Current { get; set; }

    public static IEnumerable<IPreviewControllerService> Services
    {
        get
        {
            lock(Lock)
            {
                // Returns a copy so callers can enumerate it while services are being added.
                return _services.ToList();
            }
        }
    }

    public static IEnumerable<IPreviewControllerService> AvailableServices
    {
        get
        {
            lock(Lock)
            {
                return _availableServices.ToList();
            }
        }
    }

#endregion

#region Public methods

    /// <summary>
    /// Registers an <see cref="IPreviewControllerService"/> so it can be used by the system to create previews of of
    /// Monet content and such.
    /// </summary>
    /// <param name="service">The service to register.</param>
    public static bool AddService(IPreviewControllerService service)
    {
        bool available;
        lock(Lock)
        {
            // Every service is recorded; only one that reports CanCreate when added also goes into
            // the available list, and it is never checked again later.
            _services.Add(service);
            available = service.CanCreate;
            if(available)
            {
                _availableServices.Add(service);
            }
        }

        // Logged outside the lock so the lock is not held while writing to the log.
        if(!available && Logging.IsDebugEnabled)
        {
            Logging.Logger.Debug($"{nameof(PreviewControllerServiceHost)}.{nameof(AddService)}: service of type {service.GetType()} cannot create instances, so it was not added to available services.");
        }

        return available;
    }

    /// <summary>
    /// Tries to get one of the services that can currently create instances by its name.
    /// </summary>
    /// <param name="name">Name of the service, compared case-insensitively.</param>
    /// <param name="result">The service with that name, or <see langword="null"/> if no available service was
    /// found.</param>
    /// <returns><see langword="true"/> if an available service was found; otherwise <see
    /// langword="false"/>.</returns>
    public static bool TryGetAvailableService(string name, out IPreviewControllerService? result)
    {
        lock(Lock)
        {
            int index = IndexOfAvailableService(name);
            if(index < 0)
            {
                result = null;
                return false;
            }

            result = _availableServices[index];
            return true;
        }
    }

#endregion

#region Private methods

    /// <summary>
    /// Returns the index of an available serivce by name. If the caller doesn't lock, the returned index is just for
    /// information as the list can change the direct moment after the caller checks.
    /// </summary>
    /// <param name="name">Name of service to find.</param>
    /// <returns>The index of the service or -1 when not found.</returns>
    private static int IndexOfAvailableService(string name)
    {
        // Locking again inside the caller's lock is allowed because C# locks are reentrant on the
        // same thread.
        lock(Lock)
        {
            // When several available services share a name, the first one added wins.
            return _availableServices.FindIndex(f => string.Equals(f.ServiceName, name, StringComparison.OrdinalIgnoreCase));
        }
    }

#endregion
}

/*
 * Holds one content object behind a lock and increments a version counter each time a different
 * object is assigned. The object it replaces goes to DisposeContent after the lock is released.
 * Subclasses override the loading hooks, the flags and DisposeContent, and the base versions
 * return null or false.
 */
using System.Data;
using ContentManager.DataModel;

namespace ZalvaTro.Download.Cache;

public abstract class BaseStrategy : IDisposable
{
    public virtual bool? WantStoreOnDisk => null;
    public virtual bool? NewVersionDetected => null;
    public virtual bool ChangeNotificationNeeded => false;

    private object? _content;
    private int _version;

    public int Version
    {
        get
        {
            lock (_lock) return _version;
        }
    }

    public virtual object? Content
    {
        get
        {
            lock (_lock) return _content;
        }
        set
        {
            object? oldValue;

            lock (_lock)
            {
                // Comparison is by reference, so assigning the same object again neither bumps
                // Version nor disposes it.
                if (_content == value) return;

                oldValue = _content;
                _content = value;
                // Version starts at 0, so assigning A and then B gives 2, and setting null
                // afterwards gives 3.
                _version += 1;
            }

            // Disposal runs outside the lock, so a DisposeContent override never runs while
            // holding _lock.
            if (oldValue is not null)
                DisposeContent(oldValue);
        }
    }

    public virtual bool HasContent(CachedDocument doc)
        => Content is not null;

    public virtual object? LoadFromStream(Stream? stream, DynamicUrl dynamicUrl)
        => null;

    public virtual bool NeedSourceStream
        => false;

    public virtual object? LoadFromReader(IDataReader reader)
        => null;

    protected virtual void DisposeContent(object content)
    {
    }

    ~BaseStrategy()
    {
        Dispose(disposing: false);
    }

    private bool _isDisposed;

    public virtual bool IsDisposed
        => _isDisposed;

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        // Clearing Content disposes the current content through the setter, only on the explicit
        // Dispose path.
        if (disposing)
            Content = null;

        lock (_lock)
            _isDisposed = true;
    }

    protected readonly object _lock = new();
}

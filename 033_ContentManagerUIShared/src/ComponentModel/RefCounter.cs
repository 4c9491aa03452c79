/*
 * A counter that tracks nested activity, such as the mediator's flags for handling a change from
 * the descriptor or from the source. Scoped references add on creation and remove on Dispose.
 */
using System;

namespace ContentManager.UI.Shared.ComponentModel;

public class RefCounter
{
    private int _count;

    public bool IsRefed
    {
        get { return _count > 0; }
    }

    public void AddRef()
    {
        _count++;
    }

    public void RemoveRef()
    {
        // Never drops below zero, so extra removals leave it unreferenced rather than negative.
        if (_count > 0)
        {
            _count--;
        }
    }

    public IDisposable CreateScopedRef()
    {
        return new RefCountSection(this);
    }

    private class RefCountSection : IDisposable
    {
        private readonly RefCounter _owner;

        public RefCountSection(RefCounter owner)
        {
            _owner = owner;
            _owner.AddRef();
        }

        /// <summary>
        /// Disposing the same section twice removes two references.
        /// </summary>
        public void Dispose()
        {
            _owner.RemoveRef();
        }
    }
}

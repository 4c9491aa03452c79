/*
 * Combines values that several independent sources set, keyed by source object, into one effective
 * value that a subclass's ComputeValue derives from all current entries. The result is cached and
 * recomputed lazily after any set or clear marks it dirty. SetValue and ClearValue read the
 * effective value before and after their change under one lock, and raise Changed outside the lock
 * only when the two differ. Subclasses can also adjust each incoming value through ValidateValue
 * before it is stored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ContentManager.Util;

namespace ZalvaTro.PlayerViewWpf.Transitions
{
    internal abstract class MultiSourceProperty<T>
        where T : IEquatable<T>
    {
        #region Events and such

        public event EventHandler<FieldEventArgs<T>>? Changed;
        protected virtual void OnChanged(FieldEventArgs<T> e)
        {
            Changed?.Invoke(this, e);
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Keyed by source object; a second set from the same source replaces that source's entry
        /// instead of adding another.
        /// </summary>
        readonly Dictionary<object, T> _sourcesAndValues = new();

        T _value;
        /// <summary>
        /// Starts dirty so the first read computes a value, even when there are no sources.
        /// </summary>
        bool _isDirty = true;

        protected abstract T ComputeValue(IEnumerable<T> sourceValues);

        #endregion

        #region API

        public MultiSourceProperty()
        {
        }

        public void SetValue(object source, T value)
        {
            value = ValidateValue(value);

            T oldValue, newValue;
            lock (_sourcesAndValues)
            {
                // Reading Value here computes the old effective value under the same lock; Monitor
                // locks are re-entrant, so the nested lock in the getter does not block.
                oldValue = this.Value;

                _sourcesAndValues[source] = value;
                _isDirty = true;

                newValue = this.Value;
            }
            // Compared with Equals, so a change in the mix of sources that yields the same
            // combined value raises nothing.
            if (!oldValue.Equals(newValue))
                OnChanged(FieldEventArgs.Create(newValue));
        }

        protected virtual T ValidateValue(T value)
        {
            return value;
        }

        public void ClearValue(object source)
        {
            T oldValue, newValue;
            lock (_sourcesAndValues)
            {
                oldValue = this.Value;

                // Removing an unknown source leaves the cached value valid.
                if (_sourcesAndValues.Remove(source))
                {
                    _isDirty = true;
                }

                newValue = this.Value;
            }
            if (!oldValue.Equals(newValue))
                OnChanged(FieldEventArgs.Create(newValue));
        }

        public T Value
        {
            get
            {
                lock (_sourcesAndValues)
                {
                    if (_isDirty)
                    {
                        _value = this.ComputeValue(_sourcesAndValues.Values);
                        _isDirty = false;
                    }
                    return _value;
                }
            }
        }

        #endregion
    }
}

/*
 * Event data holding the collection of machines that failed to synchronize, stored as the
 * reference passed in and exposed through the getter-only FailedMachines property.
 */
using System;
using System.Collections.Generic;
using ContentManager.DataModel;

namespace ZALVATRO.ContentManagerShared.Audit
{
    public class SynchronizationEventArgs : EventArgs
    {
        private readonly ICollection<Machine> _failedMachines;

        public SynchronizationEventArgs(ICollection<Machine> failedMachines)
        {
            _failedMachines = failedMachines;
        }

        public ICollection<Machine> FailedMachines
        {
            get
            {
                return _failedMachines;
            }
        }
    }
}

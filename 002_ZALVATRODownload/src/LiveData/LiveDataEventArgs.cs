/*
 * Carries one result from the live data pipeline to event subscribers: the final event list, the
 * group-by criteria used to order it, whether its content hash changed since the previous pass,
 * and that hash.
 */
using System;
using System.Collections.Generic;
using ContentManager.DataModel;

namespace ZalvaTro.Download.LiveData
{
    public class LiveDataEventArgs : EventArgs
    {
        public readonly IEnumerable<Event> Data;
        public readonly GroupByCriteria GroupByCriteria;
        public readonly bool DidChange;
        public readonly int DataHashCode;
        
        public LiveDataEventArgs(
            IEnumerable<Event> data, 
            GroupByCriteria groupByCriteria, 
            bool didChange, 
            int dataHashCode)
        {
            Data = data;
            GroupByCriteria = groupByCriteria;
            DidChange = didChange;
            DataHashCode = dataHashCode;
        }
    }
}

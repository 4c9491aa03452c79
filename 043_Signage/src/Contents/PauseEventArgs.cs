/*
 * Event data for a pausing player: the player and a State dictionary, created empty per instance,
 * for handlers to fill.
 */
using ContentManager.DataModel;
using System;
using System.Collections.Generic;
namespace Signage.Contents
{
    public class PauseEventArgs : EventArgs
    {
        public readonly ContentPlayer ContentPlayer;
        public readonly IDictionary<object, object> State = new Dictionary<object, object>();

        public PauseEventArgs(ContentPlayer cp)
        {
            this.ContentPlayer = cp;
        }
    }
}

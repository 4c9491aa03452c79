using ContentManager.DataModel;
using System;

namespace ContentManager.UI.ViewModels
{
    /// <summary>
    /// Event data for events that refer to a level.
    /// </summary>
    public class LevelEventArgs : EventArgs
    {
        /// <summary>
        /// Wraps the level a raised event refers to; the level is fixed once constructed.
        /// </summary>
        public LevelEventArgs(ILevel level)
        {
            Level = level;
        }

        public ILevel Level { get; private set; }
    }
}

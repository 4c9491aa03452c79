/*
 * Describes a trigger-event editor that exposes its event, its validity and change notification,
 * and can build a default event.
 */
using System;
using ContentManager.DataModel;

namespace ContentManager.UI.Forms.Triggers
{
    interface IEventControl
    {
        #region Public Properties
        bool IsValid { get; }

        TriggerEvent Event { get; set; }

        event EventHandler Changed;
        #endregion

        #region Methods
        TriggerEvent CreateDefaultEvent();
        #endregion
    }
}

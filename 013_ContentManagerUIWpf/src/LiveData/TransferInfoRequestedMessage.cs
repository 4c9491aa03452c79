/*
 * Carries a request for drag-and-drop transfer information: Source is required at construction,
 * while Containers, GuideLines, AutoSnap and SnapTolerance are set afterwards and stay null, false
 * or zero until then.
 */
using ContentManager.UI.Wpf.Controls;
using System;
using System.Collections.Generic;

namespace ContentManager.UI.Wpf.LiveData
{
    public class TransferInfoRequestedMessage
    {
        public TransferInfoRequestedMessage(ITransferContainer source)
        {
            this.Source = source ?? throw new ArgumentNullException(nameof(source));
        }

        public ITransferContainer Source { get; }

        public IEnumerable<ITransferContainer> Containers { get; set; }
        public IEnumerable<IDragElement> GuideLines { get; set; }
        public bool AutoSnap { get; set; }
        public double SnapTolerance { get; set; }
    }
}

/*
 * Exposes background color, background image, busy background image and margin specs for control
 * panel layouts, in that order.
 */
using System.Collections.Generic;
using ContentManager.UI.Shared.ComponentModel;
using ContentManager.UI.ViewModels.LiveData;

namespace ContentManager.UI.Wpf.LiveData.Descriptors
{
    public class ControlPanelLayoutDescriptor : LayoutDescriptor
    {
        private readonly PropertySpec[] _specs;

        public ControlPanelLayoutDescriptor(LayoutSettings settings)
            : base(settings)
        {
            // Runs after the LayoutDescriptor constructor has set these args to { false }, so this
            // instance's margin editor gets { true } instead.
            MarginsSpec.EditorTypeNewArgs = new object[] { true };

            _specs = new[]
            {
                this.BackgroundColorSpec,
                this.BackgroundUrlSpec,
                this.BusyBackgroundUrlSpec,
                this.MarginsSpec,
            };
        }

        public override IEnumerable<PropertySpec> PropertySpecs => _specs;
    }
}

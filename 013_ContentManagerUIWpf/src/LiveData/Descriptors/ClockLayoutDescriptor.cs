/*
 * Exposes only the background color and background image specs for clock layouts; the busy image
 * and margin specs set up by LayoutDescriptor exist on the instance but are left out of
 * PropertySpecs.
 */
using ContentManager.UI.Shared.ComponentModel;
using ContentManager.UI.ViewModels.LiveData;

namespace ContentManager.UI.Wpf.LiveData.Descriptors
{
    public class ClockLayoutDescriptor : LayoutDescriptor
    {
        private readonly PropertySpec[] _specs;

        public ClockLayoutDescriptor(LayoutSettings settings)
            : base(settings)
        {
            _specs = new[]
            {
                this.BackgroundColorSpec,
                this.BackgroundUrlSpec,
            };
        }

        public override System.Collections.Generic.IEnumerable<PropertySpec> PropertySpecs => _specs;
    }
}

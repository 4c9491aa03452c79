/*
 * Describes the weather layout with just an arrangement choice, a day-header shading switch and
 * margins; the background specs from LayoutDescriptor are not exposed.
 */
using ContentManager.DataModel;
using ContentManager.UI.Shared.ComponentModel;
using ContentManager.UI.ViewModels.LiveData;
using ContentManager.UI.Wpf.PropertyPanel;
using System.Collections.Generic;

namespace ContentManager.UI.Wpf.LiveData.Descriptors
{
    public class WeatherLayoutDescriptor : LayoutDescriptor
    {
        private readonly PropertySpec[] _specs;

        #region Init - Specs

        /// <summary>
        /// Both weather specs use CategoryLayout for category and categoryNew alike; arrangement
        /// defaults to Horizontal and shading to false.
        /// </summary>
        private readonly PropertySpec _arrangementSpec = new PropertySpec("Weather Arrangement", typeof(WeatherConditionsLayout.Arrangement), CategoryLayout, "Arrangement", categoryNew: CategoryLayout, editorTypeNew: typeof(WeatherArrangementComboboxView), defaultValue: WeatherConditionsLayout.Arrangement.Horizontal, editorType: null, converterType: null);
        private readonly PropertySpec _shadeDaySpec = new PropertySpec("Weather Shading", typeof(bool), CategoryLayout, "Shade Day Header", categoryNew: CategoryLayout, editorTypeNew: typeof(BoolCheckView), defaultValue: false, editorType: null, converterType: null);

        #endregion

        public WeatherLayoutDescriptor(LayoutSettings settings)
            : base(settings)
        {
            // Replaces the { false } editor arguments the base constructor has just set, so
            // margins here are edited with { true }.
            MarginsSpec.EditorTypeNewArgs = new object[] { true };

            _specs = new[]
            {
                _arrangementSpec,
                _shadeDaySpec,
                this.MarginsSpec,
            };
        }

        public override IEnumerable<PropertySpec> PropertySpecs => _specs;
    }
}

/*
 * Keeps a nullable TimeSpan for an app parameter, parsed with the invariant culture from the
 * current value or else the marked-up fallback. A result string exists only in edit mode with a
 * value set, formatted with the constant "c" format.
 */
using System;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ZalvaTro.Download.Context;
using ZALVATRO.Import.Apps;

namespace ContentManager.UI.ViewModels.Apps
{
    public class AppTimespanParameterViewModel : AppParameterViewModel
    {
        private TimeSpan? _timespanValue;

        #region Construction
        public AppTimespanParameterViewModel(
            SignAppMetaParameter metaParameter,
            IPlayerContext context,
            Translations translations,
            AppConfigValueInfo valueInfo,
            ParameterControlInfo controlInfo)
            : base(metaParameter, context, translations, valueInfo, controlInfo)
        {
            // A missing or unparsable current value falls back to the fallback. If neither parses,
            // the value stays null and the setter is never called.
            if (TimeSpan.TryParse(valueInfo.CurrentValue, Util.I18n.InvariantCulture, out var timespan)
                || TimeSpan.TryParse(MarkupValue(valueInfo.FallbackValue), Util.I18n.InvariantCulture, out timespan))
            {
                TimespanValue = timespan;
            }
        }
        #endregion

        #region Public Properties

        public TimeSpan? TimespanValue
        {
            get => _timespanValue;
            set
            {
                // Assigning an equal value, including null to null, raises no notifications.
                if (_timespanValue != value)
                {
                    _timespanValue = value;
                    OnPropertyChanged(nameof(TimespanValue));
                    OnParameterValueChanged();
                }
            }
        }

        public override string StringResultValue
        {
            get
            {
                if (!IsInEditMode || !TimespanValue.HasValue)
                {
                    return null;
                }

                // Example: 1 day 2 hours 30 minutes gives "1.02:30:00", and 90 seconds gives
                // "00:01:30".
                return TimespanValue.Value.ToString("c", Util.I18n.InvariantCulture);
            }
        }
        #endregion

        #region Protected Methods
        protected override void ClearValue()
        {
            // A missing or unparsable fallback resets the value to null, and that change is raised
            // through the setter.
            TimespanValue = TimeSpan.TryParse(MarkupValue(FallbackValue), Util.I18n.InvariantCulture, out var timespan)
                ? timespan
                : null;

            IsInEditMode = false;
        }
        #endregion
    }
}

using System.Drawing;
using ContentManager.Services;
using ZalvaTro.Download.Context;

namespace ContentManager.UI.PropertyControls
{
    /// <summary>
    /// The caching settings of a data content (an event list, a chart): how often its data is fetched again, and what
    /// plays instead while it has none or once it is stale (the alternate and fallback contents).
    /// </summary>
    public class CachingPropertiesControl : EntityPropertiesControl
    {
        readonly UpdatablePropertiesControl _updateControl = new UpdatablePropertiesControl { Location = new Point(0, 0) };
        readonly AlternateContentPropertiesControl _alternateControl = new AlternateContentPropertiesControl();

        public CachingPropertiesControl()
        {
            _alternateControl.Location = new Point(0, _updateControl.Bottom + 3);
            Size = new Size(382, _alternateControl.Bottom);
            Controls.Add(_updateControl);
            Controls.Add(_alternateControl);
            _updateControl.StateChanged += (s, e) => RaiseStateChanged();
            _alternateControl.StateChanged += (s, e) => RaiseStateChanged();
        }

        public override string Caption => "Caching";

        public override IPlayerContext Context
        {
            get => base.Context;
            set => base.Context = _updateControl.Context = _alternateControl.Context = value;
        }

        public override bool IsReadOnly
        {
            get => base.IsReadOnly;
            set => base.IsReadOnly = _updateControl.IsReadOnly = _alternateControl.IsReadOnly = value;
        }

        public override bool IsValid => _updateControl.IsValid && _alternateControl.IsValid;

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            _updateControl.Read(value, provider);
            _alternateControl.Read(value, provider);
        }

        public override void Write(object value)
        {
            base.Write(value);
            _updateControl.Write(value);
            _alternateControl.Write(value);
        }
    }
}

/*
 * Backs the property-panel editor for an effect property: a dropdown of effect options plus field
 * groups for drop shadow, blur and multiply. UpdateView reads the EffectsAggregate held in
 * PropertyAggregator and chooses which group is expanded. It fills each field from the aggregate,
 * showing a blank or the multi-select text where the selected items disagree. Field setters
 * validate input and write it back through SetAttribute. Picking a different option goes through
 * ChangedToEffect, which replaces the effect and its attributes with metadata defaults. An effect
 * name outside the known metadata gets an extra option appended to the list, which is dropped
 * again once a known effect or None is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using ContentManager.UI.Shared.ComponentModel;
using ContentManager.UI.ViewModels.Effects;
using ContentManager.Util;
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.ViewModels.PropertyPanel
{
    public class EffectPropertyViewModel : BasePropertyViewModel
    {
        /// <summary>
        /// Text shown in a colour field when the selected items have different colours; it falls
        /// back to "multi" when the constructor receives null.
        /// </summary>
        private readonly string _multiSelectColorText;

        public EffectPropertyViewModel(string multiSelectColorText)
        {
            _multiSelectColorText = multiSelectColorText ?? "multi";
            // Builds the initial option list, which also preselects the None wrapper, so Option is
            // set before any aggregate arrives.
            ResetEffectList();
        }

        protected override IPropertyAggregator CreateNewAggregator()
        {
            // A null EffectData makes the aggregate start as the None effect with no attributes.
            return new EffectsAggregate(null);
        }

        /// <summary>
        /// True while CustomOptions holds the extra name-only wrapper added by AddAdditionalEffect;
        /// the Update* methods use it to rebuild the plain list.
        /// </summary>
        private bool _additionalEffectOption;

        private EffectWrapper _selectedOption;

        private IEnumerable<EffectWrapper> _customOptions;

        private bool _noneExpanded;
        private bool _dropShadowExpanded;

        private string _dsColorText = String.Empty;
        private Color _dsSelectedColor;
        private string _dsOpacity;

        public bool DsOpacityAllSame { get; private set; } = true;

        private double _dsAngle;

        private string _dsDirection;

        public bool DsDirectionAllSame { get; private set; } = true;

        private string _dsBlurRadius;

        public bool DsBlurRadiusAllSame { get; private set; } = true;

        private string _dsDepth;

        public bool DsDepthAllSame { get; private set; } = true;

        private bool _blurExpanded;

        public bool AllSelectedLeftEqual { get; private set; } = true;

        private string _blurRadius;

        private bool _multiplyExpanded;

        private string _multiplyColorText = String.Empty;

        private Color _multiplySelectedColor;

        private string _label = "label";

        /// <summary>
        /// Creates a new wrapper for every entry in EffectMetadata.All and, as a side effect,
        /// points _selectedOption at the None wrapper when one is present. Because the wrappers are
        /// new instances on each call, any selection must be looked up again with FindWrapper after
        /// the list is rebuilt.
        /// </summary>
        private List<EffectWrapper> NormalEffectList()
        {
            List<EffectWrapper> list = new List<EffectWrapper>();
            foreach (EffectMetadata effect in EffectMetadata.All)
            {
                EffectWrapper wrapper = new EffectWrapper(effect);
                if (effect.Name.Equals(EffectMetadata.None.Name))
                {
                    _selectedOption = wrapper;
                }
                list.Add(wrapper);
            }

            return list;
        }

        private void ResetEffectList()
        {
            _additionalEffectOption = false;
            CustomOptions = NormalEffectList().ToArray();
        }

        /// <summary>
        /// Appends a name-only wrapper (null Data) for an effect that has no metadata, so the
        /// dropdown can still display it.
        /// </summary>
        private void AddAdditionalEffect(string name)
        {
            List<EffectWrapper> list = NormalEffectList();
            list.Add(new EffectWrapper(name));
            _additionalEffectOption = true;
            CustomOptions = list.ToArray();
        }

        public IEnumerable<EffectWrapper> CustomOptions
        {
            get { return _customOptions; }
            set { SetProperty(ref _customOptions, value); }
        }

        /// <summary>
        /// Linear search by DisplayName that returns the first match, or null when the name is not
        /// in the current list. Returning an instance from _customOptions keeps the selection
        /// identical to an item the dropdown holds.
        /// </summary>
        private EffectWrapper FindWrapper(string name)
        {
            foreach (EffectWrapper wrapper in _customOptions)
            {
                if (wrapper.DisplayName.Equals(name))
                {
                    return wrapper;
                }
            }

            return null;
        }

        /// <summary>
        /// Assigning a different option does not set _selectedOption here; it switches the
        /// aggregate's effect, and the selection changes only when UpdateView next runs. Null and
        /// the already selected name are ignored. Any name other than drop shadow, blur or
        /// multiply, including a name-only wrapper, switches to None.
        /// </summary>
        public EffectWrapper Option
        {
            get { return _selectedOption; }
            set
            {
                if (value == null)
                {
                    return;
                }

                if (!String.IsNullOrEmpty(_selectedOption?.DisplayName) &&
                    _selectedOption.DisplayName.Equals(value.DisplayName))
                {
                    return;
                }

                if (value.DisplayName.Equals(EffectMetadata.DropShadow.Name))
                {
                    ChangedToEffect(EffectMetadata.DropShadow);
                    return;
                }

                if (value.DisplayName.Equals(EffectMetadata.Blur.Name))
                {
                    ChangedToEffect(EffectMetadata.Blur);
                    return;
                }

                if (value.DisplayName.Equals(EffectMetadata.Multiply.Name))
                {
                    ChangedToEffect(EffectMetadata.Multiply);
                    return;
                }

                ChangedToEffect(EffectMetadata.None);
            }
        }

        /// <summary>
        /// Builds one EffectAttribute per metadata hint, asks it for its default value, and sends
        /// the resulting key/value map to the aggregate as the new effect. For example, a metadata
        /// entry with hints for "Radius" and nothing else yields a map holding only Radius and its
        /// default ModelValue. When a key repeats, the later value wins.
        /// </summary>
        private void ChangedToEffect(EffectMetadata metadata)
        {
            List<EffectAttribute> listEf = new List<EffectAttribute>();
            if (metadata?.AttributeHints != null)
            {
                foreach (KeyValuePair<string, string> pair in metadata.AttributeHints)
                {
                    EffectAttribute effAttr = new EffectAttribute
                    {
                        Key = pair.Key,
                        Hint = pair.Value
                    };
                    effAttr.SetDefaultValue(metadata);
                    listEf.Add(effAttr);
                }
            }

            Dictionary<string, string> dict = new Dictionary<string, string>();
            foreach (EffectAttribute effAttr in listEf)
            {
                dict[effAttr.Key] = effAttr.ModelValue;
            }

            if (PropertyAggregator is EffectsAggregate effectsAggregate)
            {
                effectsAggregate.ChangeEffect(metadata?.Name, dict);
            }
        }

        public bool NoneExpanded
        {
            get { return _noneExpanded; }
            set { SetProperty(ref _noneExpanded, value); }
        }

        public bool DropShadowExpanded
        {
            get { return _dropShadowExpanded; }
            set { SetProperty(ref _dropShadowExpanded, value); }
        }

        public string DsColorText
        {
            get { return _dsColorText; }
            set { SetProperty(ref _dsColorText, value); }
        }

        /// <summary>
        /// Only acts when the aggregator is an EffectsAggregate; otherwise the value is dropped. If
        /// conversion throws, the colour falls back to opaque grey (180,180,180) and no attribute
        /// is written. The colour text is cleared because one colour now applies to every selected
        /// item.
        /// </summary>
        public Color DsSelectedColor
        {
            get
            {
                return _dsSelectedColor;
            }
            set
            {
                if (PropertyAggregator is EffectsAggregate effectsAggregate)
                {
                    try
                    {
                        CustomColorConverter converter = new CustomColorConverter();
                        string colorString =
                            converter.ConvertToString(value);
                        _dsSelectedColor = value;
                        effectsAggregate.SetAttribute("Color", colorString);
                    }
                    catch (Exception)
                    {
                        _dsSelectedColor = Color.FromArgb(255, 180, 180, 180);
                    }

                    _dsColorText = String.Empty;
                    DsSelectedBrush = new SolidColorBrush(_dsSelectedColor);
                    OnPropertyChanged("DsSelectedBrush");
                    OnPropertyChanged("DsColorText");
                    OnPropertyChanged("DsSelectedBrush");
                }
            }
        }

        public Brush DsSelectedBrush { get; private set; }

        /// <summary>
        /// The panel shows opacity as a whole percentage from 0 to 100, but the attribute stores a
        /// fraction. For example, "50" is stored as 0.5 formatted with I18n.LocalCulture, and
        /// UpdateDropShadow multiplies it back by 100. Input that TestIntValue rejects leaves the
        /// field and attribute unchanged, but the property-change events still fire so the view
        /// shows the stored value again.
        /// </summary>
        public string DsOpacity
        {
            get { return _dsOpacity; }
            set
            {
                string numStr;
                int numVal;
                if (TestIntValue(value, 0, 100, out numStr, out numVal))
                {
                    _dsOpacity = numStr;
                    DsOpacityAllSame = true;
                    if (PropertyAggregator is EffectsAggregate effectsAggregate &&
                        double.TryParse(numStr, out double d))
                    {
                        effectsAggregate.SetAttribute("Opacity",
                            (d / 100.0).ToString(I18n.LocalCulture));
                    }
                }

                OnPropertyChanged("DsOpacity");
                OnPropertyChanged("DsOpacityAllSame");
            }
        }

        public double DsAngle
        {
            get { return _dsAngle; }
            set { SetProperty(ref _dsAngle, value); }
        }

        /// <summary>
        /// Accepts 0 to 359 and keeps DsAngle in step as a number for controls that need a double.
        /// </summary>
        public string DsDirection
        {
            get { return _dsDirection; }
            set
            {
                string numStr;
                int numVal;
                if (TestIntValue(value, 0, 359, out numStr, out numVal))
                {
                    _dsDirection = numStr;
                    DsDirectionAllSame = true;
                    if (PropertyAggregator is EffectsAggregate effectsAggregate)
                    {
                        effectsAggregate.SetAttribute("Direction", numStr);
                    }
                }

                DsAngle = numVal;
                OnPropertyChanged("DsDirection");
                OnPropertyChanged("DsDirectionAllSame");
            }
        }

        /// <summary>
        /// Same pattern as DsOpacity with bounds 0 to 250, except the accepted string is written
        /// unchanged.
        /// </summary>
        public string DsBlurRadius
        {
            get { return _dsBlurRadius; }
            set
            {
                string numStr;
                int numVal;
                if (TestIntValue(value, 0, 250, out numStr, out numVal))
                {
                    _dsBlurRadius = numStr;
                    DsBlurRadiusAllSame = true;
                    if (PropertyAggregator is EffectsAggregate effectsAggregate)
                    {
                        effectsAggregate.SetAttribute("BlurRadius", numStr);
                    }
                }

                OnPropertyChanged("DsBlurRadius");
                OnPropertyChanged("DsBlurRadiusAllSame");
            }
        }

        public string DsDepth
        {
            get { return _dsDepth; }
            set
            {
                string numStr;
                int numVal;
                if (TestIntValue(value, 0, 250, out numStr, out numVal))
                {
                    _dsDepth = numStr;
                    DsDepthAllSame = true;
                    if (PropertyAggregator is EffectsAggregate effectsAggregate)
                    {
                        effectsAggregate.SetAttribute("ShadowDepth", numStr);
                    }
                }

                OnPropertyChanged("DsDepth");
                OnPropertyChanged("DsDepthAllSame");
            }
        }

        /// <summary>
        /// Fills the drop-shadow fields from the aggregate. Backing fields are written through
        /// SetProperty with an explicit name instead of through the public setters, so reading
        /// values does not send them back to the aggregate. Each field becomes empty and its
        /// AllSame flag false when the selected items disagree. _selectedOption is assigned
        /// directly because the Option setter would replace the effect with defaults.
        /// </summary>
        private void UpdateDropShadow(EffectsAggregate agg)
        {
            if (_additionalEffectOption)
            {
                ResetEffectList();
            }

            NoneExpanded = true;
            DropShadowExpanded = true;
            BlurExpanded = false;
            MultiplyExpanded = false;
            _selectedOption = FindWrapper(EffectMetadata.DropShadow.Name);

            // A missing key also reports equal as false, so an absent attribute displays as mixed.
            string val = agg.GetAttribute("Opacity", out bool equal);
            if (equal)
            {
                val = double.TryParse(val, out double valValue) ? (valValue * 100).ToString(I18n.LocalCulture) : String.Empty;
            }
            else
            {
                val = String.Empty;
            }

            SetProperty(ref _dsOpacity, val, "DsOpacity");
            DsOpacityAllSame = equal;
            OnPropertyChanged("DsOpacityAllSame");

            val = agg.GetAttribute("Direction", out equal);
            SetProperty(ref _dsDirection, equal ? val : String.Empty, "DsDirection");
            // A direction that is mixed or not an integer leaves the angle at 0.
            if (equal && int.TryParse(val, out int angleVal))
            {
                this.DsAngle = angleVal;
            }
            else
            {
                this.DsAngle = 0;
            }
            DsDirectionAllSame = equal;
            OnPropertyChanged("DsDirectionAllSame");

            val = agg.GetAttribute("BlurRadius", out equal);
            SetProperty(ref _dsBlurRadius, equal ? val : String.Empty, "DsBlurRadius");
            DsBlurRadiusAllSame = equal;
            OnPropertyChanged("DsBlurRadiusAllSame");

            val = agg.GetAttribute("ShadowDepth", out equal);
            SetProperty(ref _dsDepth, equal ? val : String.Empty, "DsDepth");
            DsDepthAllSame = equal;
            OnPropertyChanged("DsDepthAllSame");

            // Mixed colours show the multi-select text and a grey swatch. A shared but unparsable
            // colour string also falls back to grey (180,180,180).
            val = agg.GetAttribute("Color", out equal);
            DsColorText = equal ? String.Empty : _multiSelectColorText;
            if (equal && !String.IsNullOrEmpty(val))
            {
                try
                {
                    CustomColorConverter converter = new CustomColorConverter();
                    System.Drawing.Color color = (System.Drawing.Color) converter.ConvertFromString(val);
                    _dsSelectedColor = ColorUtil.Convert(color);
                }
                catch (Exception)
                {
                    _dsSelectedColor = Color.FromArgb(255, 180, 180, 180);
                }
            }
            else
            {
                _dsSelectedColor = Color.FromArgb(255, 180, 180, 180);
            }

            DsSelectedBrush = new SolidColorBrush(_dsSelectedColor);
            OnPropertyChanged("DsSelectedBrush");
        }

        public bool BlurExpanded
        {
            get { return _blurExpanded; }
            set { SetProperty(ref _blurExpanded, value); }
        }

        /// <summary>
        /// Accepts 0 to 250 and writes the "Radius" attribute; AllSelectedLeftEqual is this field's
        /// equivalent of the drop-shadow AllSame flags.
        /// </summary>
        public string BlurRadius
        {
            get { return _blurRadius; }
            set
            {
                string numStr;
                int numVal;
                if (TestIntValue(value, 0, 250, out numStr, out numVal))
                {
                    _blurRadius = numStr;
                    AllSelectedLeftEqual = true;
                    if (PropertyAggregator is EffectsAggregate effectsAggregate)
                    {
                        effectsAggregate.SetAttribute("Radius", numStr);
                    }
                }

                OnPropertyChanged("BlurRadius");
                OnPropertyChanged("AllSelectedLeftEqual");
            }
        }

        /// <summary>
        /// Blur counterpart of UpdateDropShadow, covering its single Radius field.
        /// </summary>
        private void UpdateBlur(EffectsAggregate agg)
        {
            if (_additionalEffectOption)
            {
                ResetEffectList();
            }

            NoneExpanded = true;
            DropShadowExpanded = false;
            BlurExpanded = true;
            MultiplyExpanded = false;
            _selectedOption = FindWrapper(EffectMetadata.Blur.Name);

            string val = agg.GetAttribute("Radius", out bool equal);
            SetProperty(ref _blurRadius, equal ? val : String.Empty, "BlurRadius");
            AllSelectedLeftEqual = equal;
            OnPropertyChanged("AllSelectedLeftEqual");
        }

        public bool MultiplyExpanded
        {
            get { return _multiplyExpanded; }
            set { SetProperty(ref _multiplyExpanded, value); }
        }

        public string MultiplyColorText
        {
            get { return _multiplyColorText; }
            set { SetProperty(ref _multiplyColorText, value); }
        }

        /// <summary>
        /// Mirrors DsSelectedColor and writes the same "Color" key. Only one effect's attributes
        /// are held at a time, so the two cannot collide.
        /// </summary>
        public Color MultiplySelectedColor
        {
            get
            {
                return _multiplySelectedColor;
            }
            set
            {
                if (PropertyAggregator is EffectsAggregate effectsAggregate)
                {
                    try
                    {
                        CustomColorConverter converter = new CustomColorConverter();
                        string colorString =
                            converter.ConvertToString(value);
                        _multiplySelectedColor = value;
                        effectsAggregate.SetAttribute("Color", colorString);
                    }
                    catch (Exception)
                    {
                        _multiplySelectedColor = Color.FromArgb(255, 180, 180, 180);
                    }

                    _multiplyColorText = String.Empty;
                    MultiplySelectedBrush = new SolidColorBrush(_multiplySelectedColor);
                    OnPropertyChanged("MultiplySelectedBrush");
                    OnPropertyChanged("MultiplyColorText");
                    OnPropertyChanged("MultiplySelectedBrush");
                }
            }
        }

        public Brush MultiplySelectedBrush { get; private set; }

        /// <summary>
        /// Multiply counterpart of UpdateDropShadow, covering only the colour; it shows
        /// multi-select text and grey when colours differ or cannot be parsed.
        /// </summary>
        private void UpdateMultiply(EffectsAggregate agg)
        {
            if (_additionalEffectOption)
            {
                ResetEffectList();
            }

            NoneExpanded = true;
            DropShadowExpanded = false;
            BlurExpanded = false;
            MultiplyExpanded = true;
            _selectedOption = FindWrapper(EffectMetadata.Multiply.Name);

            string val = agg.GetAttribute("Color", out bool equal);
            MultiplyColorText = equal ? String.Empty : _multiSelectColorText;
            if (equal && !String.IsNullOrEmpty(val))
            {
                try
                {
                    CustomColorConverter converter = new CustomColorConverter();
                    System.Drawing.Color color = (System.Drawing.Color) converter.ConvertFromString(val);
                    _multiplySelectedColor = ColorUtil.Convert(color);
                }
                catch (Exception)
                {
                    _multiplySelectedColor = Color.FromArgb(255, 180, 180, 180);
                }
            }
            else
            {
                _multiplySelectedColor = Color.FromArgb(255, 180, 180, 180);
            }

            MultiplySelectedBrush = new SolidColorBrush(_multiplySelectedColor);
            OnPropertyChanged("MultiplySelectedBrush");
        }

        public string Label
        {
            get { return _label; }
            set { SetProperty(ref _label, value); }
        }

        /// <summary>
        /// The three known effects are handled only when every selected item has the same effect
        /// name. A shared name with no metadata branch gets an appended wrapper and collapses all
        /// groups. Otherwise, with None or mixed names, the plain list is restored and the
        /// selection is None when the names agree or null when they differ, which leaves the
        /// dropdown blank.
        /// </summary>
        protected override void UpdateView()
        {
            if (PropertyAggregator is EffectsAggregate aggregate)
            {
                PropertySpec propSpec = this.PropertySpec?.PropertySpecByName(this.PropertyName);
                Label = propSpec?.Description;
                if (String.IsNullOrEmpty(Label))
                {
                    // A blank label of spaces is used when the spec has no description.
                    Label = "        ";
                }

                if (aggregate.EffectName.Equals(EffectMetadata.DropShadow.Name) && aggregate.AllSelectedHaveEqualName)
                {
                    UpdateDropShadow(aggregate);
                }
                else if (aggregate.EffectName.Equals(EffectMetadata.Blur.Name) && aggregate.AllSelectedHaveEqualName)
                {
                    UpdateBlur(aggregate);
                }
                else if (aggregate.EffectName.Equals(EffectMetadata.Multiply.Name) && aggregate.AllSelectedHaveEqualName)
                {
                    UpdateMultiply(aggregate);
                }
                else if (!aggregate.EffectName.Equals(EffectMetadata.None.Name) && aggregate.AllSelectedHaveEqualName)
                {
                    AddAdditionalEffect(aggregate.EffectName);
                    NoneExpanded = false;
                    DropShadowExpanded = false;
                    BlurExpanded = false;
                    MultiplyExpanded = false;
                    _selectedOption = FindWrapper(aggregate.EffectName);
                }
                else
                {
                    if (_additionalEffectOption)
                    {
                        ResetEffectList();
                    }
                    NoneExpanded = false;
                    DropShadowExpanded = false;
                    BlurExpanded = false;
                    MultiplyExpanded = false;
                    _selectedOption = aggregate.AllSelectedHaveEqualName
                        ? FindWrapper(EffectMetadata.None.Name)
                        : null;
                }

                // Raised by hand because every branch assigns _selectedOption directly, which
                // bypasses the Option setter.
                OnPropertyChanged("Option");
            }
            base.UpdateView();
        }
    }
}

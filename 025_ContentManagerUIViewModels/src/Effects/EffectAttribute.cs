/*
 * Holds one editable attribute of a bitmap effect as a string and validates it for WPF binding
 * through IDataErrorInfo. Numeric keys are range-checked against a fixed table, KernelType against
 * the KernelType enum, and Color through ColorConverter; any other key always passes. ModelValue
 * converts between the stored model form and the displayed form, which for Opacity is a
 * percentage. SetDefaultValue seeds Value from the defaults of a fresh DropShadowEffect or
 * BlurEffect, or from fixed strings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Media.Effects;
using ContentManager.Util;
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.ViewModels.Effects;

public class EffectAttribute : MvvmViewModelBase, IDataErrorInfo
{
    /// <summary>
    /// Inclusive (min, max) bounds of the displayed value. Opacity is in percent here, so 0 to 100
    /// corresponds to a model value of 0 to 1.
    /// </summary>
    private static readonly Dictionary<string, Tuple<double, double>> _attributeRanges = new()
    {
        { "Radius", new(0.0, 250.0) },
        { "BlurRadius", new(0.0, 250.0) },
        { "ShadowDepth", new(0.0, 250.0) },
        { "Direction", new(0.0, 360.0) },
        { "Opacity", new(0.0, 100.0) }
    };

    private string _value;

    public string Key { get; set; }

    /// <summary>
    /// Example: an Opacity shown as "50" reads back as 0.5, formatted with I18n.LocalCulture, and
    /// an unparsable shown value reads back as an empty string rather than the raw text. Setting
    /// "0.25" stores "25". Other keys pass through unchanged in both directions.
    /// </summary>
    public string ModelValue
    {
        get
        {
            var result = Value;
            if (Key == "Opacity")
            {
                result = string.Empty;
                if (double.TryParse(Value, out double opacity))
                {
                    result = (opacity / 100.0).ToString(I18n.LocalCulture);
                }
            }
            return result;
        }
        set
        {
            if (Key == "Opacity")
            {
                // An unparsable opacity is ignored and the previous Value is kept.
                if (double.TryParse(value, out double opacity))
                {
                    Value = (opacity * 100.0).ToString(I18n.LocalCulture);
                }
            }
            else
            {
                Value = value;
            }
        }
    }

    public string Value
    {
        get { return _value; }
        set
        {
            // Ordinal comparison; PropertyChanged is raised only on a real change.
            if (!string.Equals(_value, value))
            {
                _value = value;
                OnPropertyChanged("Value");
            }
        }
    }

    public string Hint { get; set; }

    /// <summary>
    /// Keys not listed for the given effect, and any other metadata, leave Value untouched.
    /// </summary>
    public void SetDefaultValue(EffectMetadata metadata)
    {
        if (metadata == EffectMetadata.DropShadow)
        {
            var shadowEffect = new DropShadowEffect();
            if (Key == "BlurRadius")
                Value = shadowEffect.BlurRadius.ToString(I18n.LocalCulture);
            else if (Key == "Direction")
                Value = shadowEffect.Direction.ToString(I18n.LocalCulture);
            else if (Key == "Opacity")
                Value = (shadowEffect.Opacity * 100.0).ToString(I18n.LocalCulture);
            else if (Key == "ShadowDepth")
                Value = shadowEffect.ShadowDepth.ToString(I18n.LocalCulture);
            else if (Key == "Color")
                Value = "Black";
            else if (Key == "Optimization")
                Value = "Quality";
        }
        else if (metadata == EffectMetadata.Blur)
        {
            var blurEffect = new BlurEffect();

            if (Key == "Radius")
                Value = blurEffect.Radius.ToString(I18n.LocalCulture);
            else if (Key == "KernelType")
                Value = blurEffect.KernelType.ToString();
        }
        else if (metadata == EffectMetadata.Multiply)
        {
            if (Key == "Color")
                Value = "Black";
        }
    }

    #region Implementation of IDataErrorInfo

    public string Error
    {
        get { return string.Empty; }
    }

    /// <summary>
    /// Only the "Value" column is validated, and a null return means valid. Key must be non-null
    /// here, since Dictionary.ContainsKey throws on a null key.
    /// </summary>
    public string this[string columnName]
    {
        get
        {
            string result = null;

            if (columnName == "Value")
            {
                if (_attributeRanges.ContainsKey(Key))
                {
                    result = ValidateDouble(Value);
                }
                else if (string.Equals("KernelType", Key, StringComparison.InvariantCultureIgnoreCase))
                {
                    result = ValidateKernelType(Value);
                }
                else if (string.Equals("Color", Key, StringComparison.InvariantCultureIgnoreCase))
                {
                    result = ValidateColor(Value);
                }
            }

            return result;
        }
    }

    #endregion Implementation of IDataErrorInfo

    private string ValidateDouble(object value)
    {
        string result = null;

        double doubleValue = 0;
        // Empty or null input counts as valid. A value outside the table bounds produces a message
        // naming them; for example, 300 for Direction gives "Please enter a number from 0 to 360."
        if (!string.IsNullOrEmpty((string) value))
        {
            if (!double.TryParse((string) value, out doubleValue))
            {
                result = "Illegal characters.";
            }
            else
            {
                var range = _attributeRanges[Key];
                if (doubleValue < range.Item1 || doubleValue > range.Item2)
                {
                    result = string.Format("Please enter a number from {0} to {1}.", range.Item1, range.Item2);
                }
            }
        }

        return result;
    }

    private string ValidateKernelType(object value)
    {
        string result = null;
        KernelType kernelType;
        if (!string.IsNullOrEmpty((string) value))
        {
            if (!Enum.TryParse((string) value, out kernelType))
            {
                // The message embeds Hint, which comes from the effect's attribute hints.
                result = string.Format("Please enter {0}.", Hint);
            }
        }

        return result;
    }

    private string ValidateColor(object value)
    {
        string result = null;

        if (!string.IsNullOrEmpty((string) value))
        {
            try
            {
                // The conversion is only a probe and the parsed color is discarded. Any exception
                // from ColorConverter marks the text invalid.
                Color color = (Color) ColorConverter.ConvertFromString((string) value);
            }
            catch
            {
                result = "Please enter a valid color.";
            }
        }
        return result;
    }
}

/*
 * Builds WPF effects from a name plus string attributes, and swaps effects on elements.
 * EffectFromData matches the name case-insensitively to a new effect instance, then hands the
 * attributes to SetEffectPropertiesFromData. That method configures only blur, drop-shadow and
 * blend-mode effects. Each missing, unparsable or out-of-range value is skipped with a warning, so
 * the property keeps the effect's own default. GetDropShadowProperties returns the drop-shadow
 * values as nullables, so callers can apply only what was given. The SetEffectAndRelease overloads
 * replace an effect and pass the old one to ReleaseEffect, which calls Release only on unfrozen
 * ZalvatroShaderEffect instances.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using ContentManager.Util;
using static Logging;
using ShaderEffectLibrary;

namespace ZalvaTro.UtilWpf.ViewModels.Effects;

public static class EffectUtils
{
    /// <summary>
    /// Set effect properties from <paramref name="attributes"/> XML element attribute dictionary.
    /// </summary>
    /// <param name="effect">Effect to set properties on.</param>
    /// <param name="attributes">Attributes to parse. Key = attribute name.
    /// Value = attribute value.</param>
    public static void SetEffectPropertiesFromData(Effect? effect, IDictionary<string, string> attributes)
    {
        // EffectFromData passes null for unknown names, so null is accepted here and nothing is
        // done; attributes is not touched in that case.
        if (effect is null)
            return;

        // Only these three types are configured. Any other effect keeps its defaults whatever
        // attributes are supplied.
        if (effect is BlurEffect blurEffect)
        {
            if (attributes.TryGetValue("RenderingBias", out var renderingBias) && !string.IsNullOrEmpty(renderingBias))
            {
                // This Enum.TryParse overload is case-sensitive, so "quality" is rejected for a
                // blur. GetDropShadowProperties ignores case and would accept it.
                if (Enum.TryParse(renderingBias, out RenderingBias parsed))
                    blurEffect.RenderingBias = parsed;
                else
                    Logger.Warn("SetEffectPropertiesFromData: Couldn't parse rendering bias \"" + renderingBias + "\". Ignoring.");
            }

            if (attributes.TryGetValue("Radius", out var radius) && !string.IsNullOrEmpty(radius))
            {
                // double.TryParse uses the current culture's number format, so the accepted
                // decimal separator depends on the machine's culture.
                if (double.TryParse(radius, out var parsed))
                {
                    // Zero is allowed and negatives are rejected: "-3" logs a warning and leaves
                    // Radius at its current value.
                    if (parsed >= 0)
                        blurEffect.Radius = parsed;
                    else
                        Logger.Warn("SetEffectPropertiesFromData: Invalid radius value \"" + parsed + "\". Ignoring.");
                }
                else
                {
                    Logger.Warn("SetEffectPropertiesFromData: Couldn't parse radius \"" + radius + "\". Ignoring.");
                }
            }

            // <!ELEMENT KernelType>
            if (attributes.TryGetValue("KernelType", out var kernelType) && !string.IsNullOrEmpty(kernelType))
            {
                if (Enum.TryParse(kernelType, out KernelType parsed))
                    blurEffect.KernelType = parsed;
                else
                    Logger.Warn("SetEffectPropertiesFromData: Couldn't parse kernel type \"" + kernelType + "\". Ignoring.");
            }
        }
        else if (effect is DropShadowEffect dropShadowEffect)
        {
            // <!ATTLIST Properties
            //	Color            CDATA #REQUIRED
            //	BlurRadius       CDATA #REQUIRED
            //	Direction        CDATA #REQUIRED
            //	Opacity          CDATA #REQUIRED
            //	RenderingBias    (Quality | Performance) #REQUIRED
            //	ShadowDepth      CDATA #REQUIRED>

            GetDropShadowProperties(attributes,
                out var renderingBias,
                out var color,
                out var blurRadius,
                out var direction,
                out var opacity,
                out var shadowDepth);

            // Each property is assigned only when its attribute parsed and passed its range check,
            // so absent attributes keep the DropShadowEffect defaults rather than being
            // overwritten.
            if (renderingBias is not null)
                dropShadowEffect.RenderingBias = renderingBias.Value;
            if (blurRadius is not null)
                dropShadowEffect.BlurRadius = blurRadius.Value;
            if (color is not null)
                dropShadowEffect.Color = color.Value;
            if (direction is not null)
                dropShadowEffect.Direction = direction.Value;
            if (opacity is not null)
                dropShadowEffect.Opacity = opacity.Value;
            if (shadowDepth is not null)
                dropShadowEffect.ShadowDepth = shadowDepth.Value;
        }
        else if (effect is BlendModeEffect blendModeEffect)
        {
            // A blend-mode effect reads only the Color attribute. Without a valid color, BInput is
            // left as it was.
            var color = GetColor(attributes);
            if (color is not null)
            {
                // The color fills a 1×1 rectangle, which is wrapped as a DrawingImage inside an
                // ImageBrush; ImageBrush stretches by default, so the second shader input is a
                // uniform color at any size.
                var bInputDrawing = new GeometryDrawing(new SolidColorBrush(color.Value),
                    null,
                    new RectangleGeometry(new(0, 0, 1, 1)));
                var bInputBackground = new DrawingImage(bInputDrawing);

                blendModeEffect.BInput = new ImageBrush(bInputBackground);
            }
        }
    }

    /// <summary>
    /// Returns null when Color is missing, empty or not convertible. ColorConverter accepts XAML
    /// color text such as "#FF0000" or "Red".
    /// </summary>
    private static Color? GetColor(IDictionary<string, string> attributes)
    {
        Color? color = null;
        if (attributes.TryGetValue("Color", out var xaml) && !string.IsNullOrEmpty(xaml))
        {
            try
            {
                // ConvertFromString signals bad text by throwing, not by returning null, hence the
                // broad catch; the exception is logged along with the text.
                color = (Color)ColorConverter.ConvertFromString(xaml);
            }
            catch (Exception ex)
            {
                Logger.Warn("SetEffectPropertiesFromData: Couldn't parse color \"" + xaml + "\". Ignoring.", ex);
            }
        }

        return color;
    }

    /// <summary>
    /// Each out value stays null unless its attribute is present, non-empty, parseable and in
    /// range. A caller therefore cannot tell a missing attribute from an invalid one, only that no
    /// usable value exists. Warnings reuse the SetEffectPropertiesFromData prefix because that
    /// method is the main caller.
    /// </summary>
    public static void GetDropShadowProperties(IDictionary<string, string> attributes,
        out RenderingBias? renderingBias,
        out Color? color,
        out double? blurRadius,
        out double? direction,
        out double? opacity,
        out double? shadowDepth)
    {
        renderingBias = null;
        if (attributes.TryGetValue("RenderingBias", out var renderingBiasValue) && !string.IsNullOrEmpty(renderingBiasValue))
        {
            // ignoreCase is true here, so "performance" and "Performance" both parse.
            if (Enum.TryParse(renderingBiasValue, true, out RenderingBias parsedOut))
            {
                renderingBias = parsedOut;
            }
            else
            {
                Logger.Warn("SetEffectPropertiesFromData: Couldn't parse rendering bias \"" + renderingBiasValue + "\". Ignoring.");
            }
        }

        color = GetColor(attributes);

        blurRadius = null;
        if (attributes.TryGetValue("BlurRadius", out var blurRadiusValue) && !string.IsNullOrEmpty(blurRadiusValue))
        {
            if (double.TryParse(blurRadiusValue, out var parsedOut))
            {
                if (parsedOut >= 0)
                    blurRadius = parsedOut;
                else
                    Logger.Warn("SetEffectPropertiesFromData: Invalid blur radius value \"" + parsedOut + "\". Ignoring.");
            }
            else
            {
                Logger.Warn("SetEffectPropertiesFromData: Couldn't parse blur radius \"" + blurRadiusValue + "\". Ignoring.");
            }
        }

        direction = null;
        // Direction has no range check: "-45" or "400" is returned as given.
        if (attributes.TryGetValue("Direction", out var directionValue) && !string.IsNullOrEmpty(directionValue))
        {
            if (double.TryParse(directionValue, out var parsedOut))
                direction = parsedOut;
            else
                Logger.Warn("SetEffectPropertiesFromData: Couldn't parse direction \"" + directionValue + "\". Ignoring.");
        }

        opacity = null;
        if (attributes.TryGetValue("Opacity", out var opacityValue) && !string.IsNullOrEmpty(opacityValue))
        {
            if (double.TryParse(opacityValue, out var parsedOut))
            {
                // The range is inclusive: "0" and "1" pass, while "1.5" is logged and dropped.
                if (0 <= parsedOut && parsedOut <= 1)
                    opacity = parsedOut;
                else
                    Logger.Warn("SetEffectPropertiesFromData: Invalid opacity value \"" + parsedOut + "\". Ignoring.");
            }
            else
            {
                Logger.Warn("SetEffectPropertiesFromData: Couldn't parse opacity \"" + opacityValue + "\". Ignoring.");
            }
        }

        shadowDepth = null;
        if (attributes.TryGetValue("ShadowDepth", out var shadowDepthValue) && !string.IsNullOrEmpty(shadowDepthValue))
        {
            if (double.TryParse(shadowDepthValue, out var parsedOut))
            {
                // As with blur radius, zero depth is allowed and negative depth is rejected.
                if (parsedOut >= 0)
                    shadowDepth = parsedOut;
                else
                    Logger.Warn("SetEffectPropertiesFromData: Invalid shadow depth value \"" + parsedOut + "\". Ignoring.");
            }
            else
            {
                Logger.Warn("SetEffectPropertiesFromData: Couldn't parse shadow depth \"" + shadowDepthValue + "\". Ignoring.");
            }
        }
    }

    /// <summary>
    /// Effect factory: Return an instance of effect that corresponds to <paramref name="name"/> parameter value.
    /// </summary>
    /// <param name="name">Effect name, such as "Blur".</param>
    /// <param name="attributes">Attributes to parse and use to set created effect's properties. Key = attribute name.
    /// Value = attribute value.</param>
    /// <returns>Instance of effect that corresponds to <paramref name="name"/>. Null on error.</returns>
    public static Effect? EffectFromData(string name, IDictionary<string, string> attributes)
    {
        // The "None" name is matched exactly and case-sensitively, unlike the name comparisons
        // below.
        if (string.IsNullOrEmpty(name) || Equals(name, EffectMetadata.None.Name))
        {
            // No effect to create.
            return null;
        }

        // The comparisons use the current culture and ignore case, so "blur" and "BLUR" both
        // create a BlurEffect. The first matching branch wins.
        Effect? effect;
        if (string.Equals(name, EffectMetadata.Blur.Name, StringComparison.CurrentCultureIgnoreCase))
            effect = new BlurEffect();
        else if (string.Equals(name, EffectMetadata.DropShadow.Name, StringComparison.CurrentCultureIgnoreCase))
            effect = new DropShadowEffect();
        else if (string.Equals(name, EffectMetadata.Multiply.Name, StringComparison.CurrentCultureIgnoreCase))
            effect = new MultiplyEffect();
        else if (string.Equals(name, EffectMetadata.BandedSwirl.Name, StringComparison.CurrentCultureIgnoreCase))
            effect = new BandedSwirlEffect();
        else if (string.Equals(name, EffectMetadata.Bloom.Name, StringComparison.CurrentCultureIgnoreCase))
            effect = new BloomEffect();
        else if (string.Equals(name, EffectMetadata.BrightExtract.Name, StringComparison.CurrentCultureIgnoreCase))
            effect = new BrightExtractEffect();
        else if (string.Equals(name, EffectMetadata.ColorKeyAlpha.Name, StringComparison.CurrentCultureIgnoreCase))
            effect = new ColorKeyAlphaEffect();
        else if (string.Equals(name, EffectMetadata.ColorTone.Name, StringComparison.CurrentCultureIgnoreCase))
            effect = new ColorToneEffect();
        else if (string.Equals(name, EffectMetadata.ContrastAdjust.Name, StringComparison.CurrentCultureIgnoreCase))
            effect = new ContrastAdjustEffect();
        else if (string.Equals(name, EffectMetadata.DirectionalBlur.Name, StringComparison.CurrentCultureIgnoreCase))
            effect = new DirectionalBlurEffect();
        else if (string.Equals(name, EffectMetadata.Embossed.Name, StringComparison.CurrentCultureIgnoreCase))
            effect = new EmbossedEffect();
        else if (string.Equals(name, EffectMetadata.Gloom.Name, StringComparison.CurrentCultureIgnoreCase))
            effect = new GloomEffect();
        else if (string.Equals(name, EffectMetadata.GrowablePoissonDisk.Name, StringComparison.CurrentCultureIgnoreCase))
            effect = new GrowablePoissonDiskEffect();
        else if (string.Equals(name, EffectMetadata.InvertColor.Name, StringComparison.CurrentCultureIgnoreCase))
            effect = new InvertColorEffect();
        else if (string.Equals(name, EffectMetadata.LightStreak.Name, StringComparison.CurrentCultureIgnoreCase))
            effect = new LightStreakEffect();
        else if (string.Equals(name, EffectMetadata.Magnify.Name, StringComparison.CurrentCultureIgnoreCase))
            effect = new MagnifyEffect();
        else if (string.Equals(name, EffectMetadata.Monochrome.Name, StringComparison.CurrentCultureIgnoreCase))
            effect = new MonochromeEffect();
        else if (string.Equals(name, EffectMetadata.Pinch.Name, StringComparison.CurrentCultureIgnoreCase))
            effect = new PinchEffect();
        else if (string.Equals(name, EffectMetadata.Pixelate.Name, StringComparison.CurrentCultureIgnoreCase))
            effect = new PixelateEffect();
        else if (string.Equals(name, EffectMetadata.Ripple.Name, StringComparison.CurrentCultureIgnoreCase))
            effect = new RippleEffect();
        else if (string.Equals(name, EffectMetadata.Sharpen.Name, StringComparison.CurrentCultureIgnoreCase))
            effect = new SharpenEffect();
        else if (string.Equals(name, EffectMetadata.SmoothMagnify.Name, StringComparison.CurrentCultureIgnoreCase))
            effect = new SmoothMagnifyEffect();
        else if (string.Equals(name, EffectMetadata.Swirl.Name, StringComparison.CurrentCultureIgnoreCase))
            effect = new SwirlEffect();
        else if (string.Equals(name, EffectMetadata.ToneMapping.Name, StringComparison.CurrentCultureIgnoreCase))
            effect = new ToneMappingEffect();
        else if (string.Equals(name, EffectMetadata.ToonShader.Name, StringComparison.CurrentCultureIgnoreCase))
            effect = new ToonShaderEffect();
        else if (string.Equals(name, EffectMetadata.ZoomBlur.Name, StringComparison.CurrentCultureIgnoreCase))
            effect = new ZoomBlurEffect();
        else
        {
            // Unknown names produce null after a warning. The null still goes through
            // SetEffectPropertiesFromData, which returns at once.
            Logger.Warn("Effect factory didn't understand name '" + name + "'. Ignoring.");
            effect = null;
        }

        // The attributes only reach the newly created instance. Shader effects other than
        // BlendModeEffect types get no properties from them.
        SetEffectPropertiesFromData(effect, attributes);

        return effect;
    }

    public static void SetEffectAndRelease(UIElement element, Effect? value)
    {
        // The identity check matters: assigning the current effect again would otherwise release
        // the very effect being kept. The old effect is detached from the element before it is
        // released.
        void SetNow()
        {
            if (element.Effect != value)
            {
                var orphan = element.Effect;
                element.Effect = null;
                if (orphan is not null)
                {
                    ReleaseEffect(orphan);
                }

                if (value is not null)
                {
                    element.Effect = value;
                }
            }
        }

        // WPF elements are bound to their dispatcher thread. Off that thread the swap is queued
        // with BeginInvoke and runs later, so this call can return before the effect changes.
        if (element.CheckAccess())
        {
            SetNow();
        }
        else
        {
            _ = element.Dispatcher.BeginInvoke(SetNow);
        }
    }

    /// <summary>
    /// Unlike the UIElement overload there is no dispatcher check, so this must run on the thread
    /// that owns the visual.
    /// </summary>
    public static void SetEffectAndRelease(ContainerVisual containerVisual, Effect? value)
    {
        // Same order as SetNow: the identity check keeps a reassigned effect from being released,
        // and the old effect is cleared before Release.
        if (containerVisual.Effect != value)
        {
            var orphan = containerVisual.Effect;
            containerVisual.Effect = null;
            if (orphan is not null)
            {
                ReleaseEffect(orphan);
            }

            if (value is not null)
            {
                containerVisual.Effect = value;
            }
        }
    }

    public static void ReleaseEffect(Effect effect)
    {
        // Frozen effects are skipped, and only ZalvatroShaderEffect instances have anything to
        // release.
        if (!effect.IsFrozen && effect is ZalvatroShaderEffect shaderEffect)
        {
            shaderEffect.Release();
        }
    }
}

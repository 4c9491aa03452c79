/*
 * Defines a fixed set of named image effects as static instances of a sealed class with a private
 * constructor. Each effect is tagged with a source type, and some also carry text hints describing
 * accepted attribute values. The static constructor runs after all field initializers: it assigns
 * the source types, adds the hints and fills the list exposed by All. All lists only None, Drop
 * Shadow, Blur and Multiply, in that order; the other effects are reachable only through their own
 * fields.
 */
using System.Collections.Generic;

namespace ContentManager.Util
{
    public sealed class EffectMetadata
    {
        public readonly string Name;

        /// <summary>
        /// Created on the first AddAttributeHint call and left null for effects that never get a
        /// hint.
        /// </summary>
        private Dictionary<string, string> _attributeHints;

        /// <summary>
        /// These constants are the keys used in the hint dictionary.
        /// </summary>
        public const string AttributeKeyRadius = "Radius";
        public const string AttributeKeyBlurRadius = "BlurRadius";
        public const string AttributeKeyShadowDepth = "ShadowDepth";
        public const string AttributeKeyDirection = "Direction";
        public const string AttributeKeyOpacity = "Opacity";
        public const string AttributeKeyOptimization = "Optimization";
        public const string AttributeKeyRenderingBias = "RenderingBias";
        public const string AttributeKeyColor = "Color";
        public const string AttributeKeyKernelType = "KernelType";

        /// <summary>
        /// Declared above the instance fields so it exists before them; static initializers run in
        /// textual order, and the static constructor fills the list afterwards.
        /// </summary>
        private static readonly List<EffectMetadata> _all = new List<EffectMetadata>();

        public static readonly EffectMetadata None = new EffectMetadata("None");
        public static readonly EffectMetadata Blur = new EffectMetadata("Blur");
        public static readonly EffectMetadata DropShadow = new EffectMetadata("Drop Shadow");
        public static readonly EffectMetadata Multiply = new EffectMetadata("Multiply");
        public static readonly EffectMetadata BandedSwirl = new EffectMetadata("Banded Swirl");
        public static readonly EffectMetadata Bloom = new EffectMetadata("Bloom");
        public static readonly EffectMetadata BrightExtract = new EffectMetadata("Bright Extract");
        public static readonly EffectMetadata ColorKeyAlpha = new EffectMetadata("Color Key Alpha");
        public static readonly EffectMetadata ColorTone = new EffectMetadata("Color Tone");
        public static readonly EffectMetadata ContrastAdjust = new EffectMetadata("Contrast Adjust");
        public static readonly EffectMetadata DirectionalBlur = new EffectMetadata("Directional Blur");
        public static readonly EffectMetadata Embossed = new EffectMetadata("Embossed");
        public static readonly EffectMetadata Gloom = new EffectMetadata("Gloom");
        public static readonly EffectMetadata GrowablePoissonDisk = new EffectMetadata("Growable Poisson Disk");
        public static readonly EffectMetadata InvertColor = new EffectMetadata("Invert Color");
        public static readonly EffectMetadata LightStreak = new EffectMetadata("Light Streak");
        public static readonly EffectMetadata Magnify = new EffectMetadata("Magnify");
        public static readonly EffectMetadata Monochrome = new EffectMetadata("Monochrome");
        public static readonly EffectMetadata Pinch = new EffectMetadata("Pinch");
        public static readonly EffectMetadata Pixelate = new EffectMetadata("Pixelate");
        public static readonly EffectMetadata Ripple = new EffectMetadata("Ripple");
        public static readonly EffectMetadata Sharpen = new EffectMetadata("Sharpen");
        public static readonly EffectMetadata SmoothMagnify = new EffectMetadata("Smooth Magnify");
        public static readonly EffectMetadata Swirl = new EffectMetadata("Swirl");
        public static readonly EffectMetadata ToneMapping = new EffectMetadata("Tone Mapping");
        public static readonly EffectMetadata ToonShader = new EffectMetadata("Toon Shader");
        public static readonly EffectMetadata ZoomBlur = new EffectMetadata("Zoom Blur");
        /// <summary>
        /// The constructor is private, so the static fields are the only instances and a reference
        /// comparison identifies an effect.
        /// </summary>
        private EffectMetadata(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Set only in the static constructor; None is never assigned and keeps
        /// default(EffectSourceType).
        /// </summary>
        public EffectSourceType SourceType { get; private set; }

        /// <summary>
        /// Returns the internal dictionary itself, or null for effects without hints. Only Blur (2
        /// hints), DropShadow (6) and Multiply (1) get any.
        /// </summary>
        public IDictionary<string, string> AttributeHints
        {
            get
            {
                return _attributeHints;
            }
        }

        static EffectMetadata()
        {
            // Blur and DropShadow are marked System; every other effect except None is marked
            // PixelShader in the next statement.
            Blur.SourceType = DropShadow.SourceType = EffectSourceType.System;
            Multiply.SourceType = BandedSwirl.SourceType = Bloom.SourceType = BrightExtract.SourceType =
                ColorKeyAlpha.SourceType = ColorTone.SourceType = ContrastAdjust.SourceType =
                DirectionalBlur.SourceType = Embossed.SourceType = Gloom.SourceType = GrowablePoissonDisk.SourceType =
                InvertColor.SourceType = LightStreak.SourceType = Magnify.SourceType = Monochrome.SourceType =
                Pinch.SourceType = Pixelate.SourceType = Ripple.SourceType = Sharpen.SourceType =
                SmoothMagnify.SourceType = Swirl.SourceType = ToneMapping.SourceType = ToonShader.SourceType =
                ZoomBlur.SourceType = EffectSourceType.PixelShader;

            // LEGACY HINTS

            Blur.AddAttributeHint(AttributeKeyRadius, "Number from 0 to 250");
            Blur.AddAttributeHint(AttributeKeyKernelType, @"""Box"" or ""Gaussian""");
            // Drop Shadow gets six hints, and later calls with the same key would replace earlier
            // ones.
            DropShadow.AddAttributeHint(AttributeKeyBlurRadius, "Number from 0 to 250");
            DropShadow.AddAttributeHint(AttributeKeyColor, "Any color");
            DropShadow.AddAttributeHint(AttributeKeyDirection, "Angle in degrees from 0 to 360");
            DropShadow.AddAttributeHint(AttributeKeyOpacity, "Number from 0 (transparent) to 100 (opaque)");
            DropShadow.AddAttributeHint(AttributeKeyShadowDepth, "Number from 0 to 250");
            DropShadow.AddAttributeHint(AttributeKeyOptimization, "Choose between Quality and Performance");
            Multiply.AddAttributeHint(AttributeKeyColor, "Any color");

            _all.AddRange(new[]
            {
                DropShadow, Blur,
                Multiply,
            });
            // None is inserted at index 0 after the others are added, so All yields None,
            // DropShadow, Blur, Multiply.
            _all.Insert(0, None);
        }

        /// <summary>
        /// A repeated key overwrites the earlier hint instead of throwing.
        /// </summary>
        private void AddAttributeHint(string key, string value)
        {
            if (_attributeHints == null)
                _attributeHints = new Dictionary<string, string>();

            _attributeHints[key] = value;
        }

        /// <summary>
        /// Enumerates in the order set by the static constructor.
        /// </summary>
        public static IEnumerable<EffectMetadata> All
        {
            get
            {
                return _all;
            }
        }

        /// <summary>
        /// Returns the display name, such as "Drop Shadow" with its space, not the field name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}

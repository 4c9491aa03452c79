/*
 * Holds the attributes of a text format (font family, size, GDI or WPF styling, color, alignment,
 * size behavior, leading, an optional frame and an optional effect) and converts them to and from
 * a comma-separated key=value property string. The GDI Style enum and the four WPF strings are
 * alternatives. IsUsingGdiStyle picks which set counts in ToString, equality, hashing, the
 * property string and the TextFormatUtil helpers. AutoSize is kept for migration and feeds into
 * SizeBehavior, whose setter records that the migration happened. ToPropertyString and
 * ParsePropertyString share the _frameTypes table and the Effect key prefix, so the two must
 * change together.
 */
using ContentManager.Util;
using ZalvaTro.Base;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml.Serialization;
using ContentManager.DataModel;
using System.Linq;
using Color = System.Drawing.Color;

namespace ContentManager.DataModel
{
    /// <summary>
    /// Text format attributes.
    /// When adding attributes be sure to edit Assign, Equals,
    /// GetHashCode and the property string functions.
    /// </summary>
    [Serializable]
    public class TextFormat : BaseLevel
    {
        /// <summary>
        /// Non-positive sizes are ignored and the previous value is kept (36 by default). This
        /// applies to the constructor and to a parsed Size=0 as well, which leaves the size at 36.
        /// </summary>
        [ExternalPropertyAttribute("property_fontSize")]
        public virtual float SizeInPoints
        {
            get { return _sizeInPoints; }
            set {
                if (value>0f)
                    _sizeInPoints=value; }
        }

        /// <summary>
        /// User-known font name.
        /// </summary>
        [ExternalPropertyAttribute("property_fontFamily")]
        public virtual string FamilyName
        {
            get { return _familyName; }
            set { _familyName = value; }
        }
        /// <summary>
        /// Returns the font name suitable for displaying to the user,
        /// by stripping off the "external resource" portion of our made-up
        /// metadata that we're seeing in the modern TextFormat.
        /// </summary>
        [XmlIgnore]
        public virtual string DisplayFamilyName
        {
            // Keeps only the text after the last '#', so a family name such as "res#Arial"
            // displays as "Arial"; a name without '#' is returned unchanged. FamilyName must not
            // be null here, or Contains throws.
            get
            {
                string dupe = FamilyName;

                if (dupe.Contains("#"))
                {
                    int index = dupe.LastIndexOf('#') + 1;
                    dupe = dupe.Substring(index, dupe.Length - index);
                }

                return dupe;
            }
        }

        private FontStyle _style;
        [ExternalPropertyAttribute("property_fontStyle")]
        public virtual FontStyle Style
        {
            get { return _style; }
            set { _style = value; }
        }

        /// <summary>
        /// Once any of the four WPF strings is non-empty, they replace Style as the active styling;
        /// see IsUsingGdiStyle.
        /// </summary>
        private string _wpfStretch;
        [ExternalPropertyAttribute("property_wpfFontStretch")]
        public virtual string WpfStretch
        {
            get { return _wpfStretch; }
            set { _wpfStretch = value; }
        }

        private string _wpfStyle;
        [ExternalPropertyAttribute("property_wpfFontStyle")]
        public virtual string WpfStyle
        {
            get { return _wpfStyle; }
            set { _wpfStyle = value; }
        }

        private string _wpfWeight;
        [ExternalPropertyAttribute("property_wpfFontWeight")]
        public virtual string WpfWeight
        {
            get { return _wpfWeight; }
            set { _wpfWeight = value; }
        }

        private string _wpfDecorations;
        [ExternalPropertyAttribute("property_wpfTextDecorations")]
        public virtual string WpfDecorations
        {
            get { return _wpfDecorations; }
            set { _wpfDecorations = value; }
        }

        private EffectData _effect;
        [ExternalPropertyAttribute("property_effect")]
        public virtual EffectData Effect
        {
            get { return _effect; }

            set { this.ProcessChange(ref _effect, value); }
        }
        [XmlIgnore]
        public virtual Color ForeColor
        {
            get { return _foreColor; }
            set { _foreColor = value; }
        }
        /// <summary>
        /// Text form of ForeColor, used for serialization because ForeColor itself is XML-ignored.
        /// Conversion goes through Forms.ColorToText and ColorFromText.
        /// </summary>
        [ExternalPropertyAttribute("property_fontColor")]
        public virtual string ForeColorHtml
        {
            get { return Forms.ColorToText(ForeColor); }
            set { ForeColor = Forms.ColorFromText(value); }
        }
        [ExternalPropertyAttribute("property_contentAlignment")]
        public virtual ContentAlignment Alignment
        {
            get { return _alignment; }
            set { _alignment = value; }
        }
        private EventListLabelFrame _frame;
        [ExternalPropertyAttribute("property_frame")]
        public virtual EventListLabelFrame Frame
        {
            get { return _frame; }
            set { this.ProcessChange(ref _frame, value); }
        }
        /// <summary>
        /// Legacy flag read from SizeBehavior: it is true exactly when SizeBehavior is ShrinkFont.
        /// Setting it works only before migration. CoerceAutoSize goes through the SizeBehavior
        /// setter, so the first effective set also marks the format as migrated. As a result,
        /// setting false and then true leaves KeepFontsText.
        /// </summary>
        public virtual bool AutoSize
        {
            get { return SizeBehavior==TextSizeBehavior.ShrinkFont; }
            set
            {
                if(!HasMigratedAutoSize)
                    CoerceAutoSize(value);
            }
        }

        /// <summary>
        /// Writes SizeBehavior without checking HasMigratedAutoSize. ParsePropertyString calls this
        /// directly, so an AutoSize key in a property string is always applied.
        /// </summary>
        private void CoerceAutoSize(bool value)
        {
            SizeBehavior = value ? TextSizeBehavior.ShrinkFont : TextSizeBehavior.KeepFontsText;
        }

        private bool _hasMigratedAutoSize;
        /// <summary>
        /// Controlling/tracking variable--Denotes whether we've already migrated autosize to the new variable
        /// This prevents future setting of the autosize value from resetting the size behavior when it shouldn't.
        /// </summary>
        public virtual bool HasMigratedAutoSize
        {
            get { return _hasMigratedAutoSize; }
            set { _hasMigratedAutoSize = value; }
        }
        /// <summary>
        /// Setting this always sets HasMigratedAutoSize to true, which makes later AutoSize
        /// assignments do nothing. It is XML-ignored; SerializableSizeBehavior carries it as a
        /// string under the element name SizeBehavior.
        /// </summary>
        [ExternalPropertyAttribute("property_sizeBehavior")]
        [XmlIgnore]
        public virtual TextSizeBehavior SizeBehavior
        {
            get { return _sizeBehavior; }
            set { _sizeBehavior = value;
              HasMigratedAutoSize=true;}
        }
        /// <summary>
        /// With ShrinkFont as the default, AutoSize reads true on a new instance.
        /// </summary>
        private TextSizeBehavior _sizeBehavior = TextSizeBehavior.ShrinkFont;
        /// <summary>
        /// Purely for serialization purposes. Not intended for human-consumption.
        /// </summary>
        [XmlElement("SizeBehavior")]
        public virtual string SerializableSizeBehavior
        {
            get { return SizeBehavior.ToString(); }
            // Converts the text through EnumUtils.Convert with ShrinkFont passed as the default
            // argument, then goes through the SizeBehavior setter. Deserializing this element
            // therefore also marks the format as migrated, and any AutoSize value assigned after
            // it is ignored.
            set { SizeBehavior = EnumUtils.Convert(this,value, TextSizeBehavior.ShrinkFont); }
        }

        private bool _hasLeading;
        [ExternalPropertyAttribute("property_hasLeading")]
        public virtual bool HasLeading
        {
            get { return _hasLeading; }
            set { _hasLeading = value; }
        }
        /// <summary>
        /// Leading is written to the property string only when HasLeading is true, but Equals and
        /// GetHashCode compare it in every case.
        /// </summary>
        private double _leading;
        [ExternalPropertyAttribute("property_fontLeading")]
        public virtual double Leading
        {
            get { return _leading; }
            set { _leading = value; }
        }
        private string _variableName;

        [ExternalPropertyAttribute("property_textFormatVariable")]
        public virtual string VariableName
        {
            get { return _variableName; }
            set { _variableName = value; }
        }
        /// <summary>
        /// Always false, which under the XmlSerializer Specified convention keeps the Name member
        /// out of the XML.
        /// </summary>
        [XmlIgnore]
        public override bool NameSpecified
        {
            get
            {
                return false;
            }
        }

        private float _sizeInPoints = 36f;
        private string _familyName = "Microsoft Sans Serif";
        private Color _foreColor = Color.White;
        private ContentAlignment _alignment = ContentAlignment.MiddleCenter;

        /// <summary>
        /// The values pass through the property setters, so a non-positive sizeInPoints leaves the
        /// default of 36.
        /// </summary>
        public TextFormat(string familyName, float sizeInPoints, FontStyle style, Color foreColor, ContentAlignment alignment)
        {
            FamilyName = familyName;
            SizeInPoints = sizeInPoints;
            Style = style;
            this.ForeColor = foreColor;
            this.Alignment = alignment;
        }
        public TextFormat()
        {            
        }

        /// <summary>
        /// True only when all four WPF strings are null or empty; the GDI Style flags then govern.
        /// Setting any WPF string switches the format to WPF styling everywhere Style would
        /// otherwise be used.
        /// </summary>
        public virtual bool IsUsingGdiStyle()
        {
            return (string.IsNullOrEmpty(WpfStretch) && string.IsNullOrEmpty(WpfStyle) && string.IsNullOrEmpty(WpfWeight) && string.IsNullOrEmpty(WpfDecorations));
        }

        public override string ToString()
        {
            string styleText = IsUsingGdiStyle() ? "Style: " + Style.ToString() : string.Format("Stretch: {0}; Style: {1}; Weight: {2}; Decorations: {3}", WpfStretch, WpfStyle, WpfWeight, WpfDecorations);
            string alignText = Forms.ContentAlignmentToString(Alignment);
            string frameText = (Frame == null ? "<none>" : string.Format("{{{0}}}", Frame));
            string effectText = (Effect == null ? "<none>" : string.Format("{{{0}}}", Effect));
            return string.Format("{0} {1} pt.; {2}; Color: {3}; Alignment: {4}; Frame: {5}; Effect: {6}",
                DisplayFamilyName, SizeInPoints, styleText, ForeColorHtml, alignText, frameText, effectText);
        }

        /// <summary>
        /// Two-way table between the short FrameType token used in property strings and the full
        /// type name of each frame class. ToPropertyString looks entries up by type name.
        /// ParsePropertyString looks them up by token, ignoring case, and creates the type from its
        /// name.
        /// </summary>
        private static readonly List<Tuple<string, string>> _frameTypes = new List<Tuple<string, string>>()
        {
            new Tuple<string, string>("EventList", typeof(EventListLabelFrame).FullName),
            new Tuple<string, string>("Circle", typeof(CircleLabelFrame).FullName),
            new Tuple<string, string>("Square", typeof(SquareLabelFrame).FullName),
            new Tuple<string, string>("Rectangle", typeof(RectangleLabelFrame).FullName),
        };

        #region "Property string serialization functions"

        /// <summary>
        /// ParsePropertyString would read commas inside the decorations as element separators, so
        /// they are written as '|' and turned back into commas on parse. For example,
        /// "Underline,Strikethrough" is stored as "Underline|Strikethrough". Null stays null.
        /// </summary>
        private string WpfDecorationsToPropertyString()
        {
            return WpfDecorations?.Replace(',', '|');
        }

        private static string WpfDecorationsFromPropertyString(string value)
        {
            return value?.Replace('|', ',');
        }

        /// <summary>
        /// Builds the comma-separated key=value form that ParsePropertyString reads back. Numbers
        /// use the invariant culture, so the string reads the same under every locale. With no
        /// frame, the four Frame keys are still written with empty values, such as "FrameType=",
        /// which the parser treats as no frame.
        /// </summary>
        public virtual string ToPropertyString()
        {
            string frameType = string.Empty;
            if (Frame != null)
            {
                // Frame must be one of the four types in _frameTypes; for any other type, First
                // throws InvalidOperationException.
                frameType = _frameTypes.First(s => s.Item2.Equals(Frame.GetType().FullName, StringComparison.OrdinalIgnoreCase)).Item1;
            }
            string frameBackColor = Frame != null ? Frame.BackColorHtml : string.Empty;
            string frameBorderColor = Frame != null ? Frame.BorderColorHtml : string.Empty;
            string frameOpacity = Frame != null ? Frame.Opacity.ToString(I18n.InvariantCulture) : string.Empty;
            // Writes either Style=... or the four WPF keys, never both, following IsUsingGdiStyle.
            // The WPF key named Face maps to WpfStyle.
            string styleText = IsUsingGdiStyle() ? "Style=" + Style.ToString() : string.Format("Stretch={0}, Face={1}, Weight={2}, Decorations={3}", WpfStretch, WpfStyle, WpfWeight, WpfDecorationsToPropertyString());

            string text = string.Format(I18n.InvariantCulture,
                "Font={0}, Size={1}, {2}, FontColor={3}, Alignment={4}, SizeBehavior={5}, FrameType={6}, FrameBackColor={7}, FrameBorderColor={8}, FrameOpacity={9}"
                , FamilyName
                , SizeInPoints, styleText
                , ForeColorHtml, Alignment, SizeBehavior, frameType, frameBackColor, frameBorderColor, frameOpacity);
            if (HasLeading)
            {
                // The R format lets the double parse back to the same value.
                text += string.Format(I18n.InvariantCulture, ", Leading={0:R}", Leading);
            }
            // The effect name is written as Effect=Name, and each attribute as Effect followed by
            // its key (for example EffectSpeed=2). The parser uses this prefix to tell the name
            // from the attributes.
            if (Effect != null)
            {
                StringBuilder effectStringBuilder = new StringBuilder();
                effectStringBuilder.AppendFormat(I18n.InvariantCulture, "{0}={1}", EffectToken, Effect.Name);
                foreach (KeyValuePair<string, string> attribute in Effect.Attributes)
                {
                    effectStringBuilder.AppendFormat(I18n.InvariantCulture, ", {0}{1}={2}"
                        , EffectToken, attribute.Key, attribute.Value);
                }
                text += ", " + effectStringBuilder;
            }
            return text;
        }

        /// <summary>
        /// Wraps ParsePropertyString. Any exception is logged as a warning and gives false with
        /// textFormat null; this includes ArgumentNullException for a null string and an
        /// out-of-range FrameOpacity rejected by the Opacity setter. A null result from parsing
        /// also gives false.
        /// </summary>
        public static bool TryParsePropertyString(string val, out TextFormat textFormat)
        {
            bool parsedSuccessfully = false;
            textFormat = null;
            try
            {
                textFormat = ParsePropertyString(val);
                parsedSuccessfully = textFormat != null;
            }
            catch(Exception ex)
            {
                Logging.Logger.WarnFormat("Exception when parsing TextFormat string {0}, exception={1}",
                    val, ex);
            }
            return parsedSuccessfully;
        }

        // Note: If this is expanded to accept more options,
        //       make sure that you return <null> if parsing fails.
        private static TextFormat ParsePropertyString(string val)
        {
            // Returns null unless both Font and Size are present, and also when FrameType names no
            // known frame. For most keys, an unparsable value just skips that element.
            if (val == null)
            {
                throw new ArgumentNullException("val");
            }

            // Empty entries from doubled or trailing commas are dropped. Because commas separate
            // elements, no value can contain one, hence the '|' encoding for decorations.
            string[] elements = val.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            TextFormat textFormat = new TextFormat();
            string frameType = string.Empty;
            string frameBackColor = string.Empty;
            string frameBorderColor = string.Empty;
            int frameOpacity = 0;
            string effectName = null;
            Dictionary<string, string> effectAttributes = new Dictionary<string, string>();
            bool haveSizeFamily = false;
            bool haveSize = false;

            foreach (string element in elements)
            {
                // Only elements with exactly one '=' are used. Anything else, such as a bare word
                // or a value that contains '=', is ignored.
                string[] keyVal = element.Split('=');

                if (keyVal.Length == 2)
                {
                    string key = keyVal[0].Trim();
                    string value = keyVal[1].Trim();
                    // Keys that start with Effect, in any case, hold effect data: the bare key
                    // gives the effect name, and a suffix gives an attribute name. This check runs
                    // before the switch, so no ordinary key may begin with Effect.
                    if (key.StartsWith(EffectToken, StringComparison.CurrentCultureIgnoreCase))
                    {
                        string elementName = key.Substring(EffectToken.Length);
                        if (string.IsNullOrEmpty(elementName))
                        {
                            effectName = value;
                        }
                        else
                        {
                            effectAttributes[elementName] = value;
                        }
                    }
                    else
                    {

                        // Unknown keys are ignored. A continue abandons an element whose value
                        // fails to parse, and the default stays in place.
                        switch (key.ToLower())
                        {
                            case "font":
                                textFormat.FamilyName = value;
                                // Any Font value, even an empty one, satisfies the Font
                                // requirement.
                                haveSizeFamily = true;
                                break;
                            case "size":
                                float floatVal;
                                if (!float.TryParse(value, NumberStyles.Float, I18n.InvariantCulture, out floatVal))
                                {
                                    continue;
                                }
                                textFormat.SizeInPoints = floatVal;
                                // Size=0 parses and counts as present, but the setter ignores it,
                                // so the result keeps 36.
                                haveSize = true;
                                break;
                            case "style":
                                FontStyle fontStyle;
                                if (!Enum.TryParse(value, true, out fontStyle))
                                {
                                    continue;
                                }
                                textFormat.Style = fontStyle;
                                break;
                            case "stretch":
                                textFormat.WpfStretch = value;
                                break;
                            case "face":
                                textFormat.WpfStyle = value;
                                break;
                            case "weight":
                                textFormat.WpfWeight = value;
                                break;
                            case "decorations":
                                textFormat.WpfDecorations = WpfDecorationsFromPropertyString(value);
                                break;
                            case "fontcolor":
                                textFormat.ForeColorHtml = value;
                                break;
                            case "alignment":
                                ContentAlignment contentAlignment;
                                if (!Enum.TryParse(value, true, out contentAlignment))
                                {
                                    continue;
                                }
                                textFormat.Alignment = contentAlignment;
                                break;
                            case "autosize":
                                bool autosize;
                                if (!bool.TryParse(value, out autosize))
                                    continue;
                                // Bypasses the AutoSize migration guard. Between this and a
                                // SizeBehavior element in the same string, whichever appears later
                                // wins.
                                textFormat.CoerceAutoSize(autosize);
                                break;
                            case "sizebehavior":
                                TextSizeBehavior sizeBehavior;
                                if (!Enum.TryParse(value, true, out sizeBehavior))
                                    continue;
                                textFormat.SizeBehavior = sizeBehavior;
                                break;
                            case "frametype":
                                frameType = value;
                                break;
                            case "framebackcolor":
                                frameBackColor = value;
                                break;
                            case "framebordercolor":
                                frameBorderColor = value;
                                break;
                            case "frameopacity":
                                // A failed parse leaves frameOpacity at 0 instead of raising an
                                // error. A value outside 0 to 255 throws later, in the Opacity
                                // setter.
                                int.TryParse(value, out frameOpacity);
                                break;
                            case "leading":
                                {
                                    double doubleVal;
                                    // Like Size, this is parsed with invariant culture so it reads
                                    // the same under every locale.
                                    if (double.TryParse(value, NumberStyles.Float, I18n.InvariantCulture, out doubleVal))
                                    {
                                        textFormat.HasLeading = true;
                                        textFormat.Leading = doubleVal;
                                    }
                                }
                                break;
                        }
                    }
                }
            }
            // Checked after the whole loop, so Font and Size may appear in any order.
            if (!haveSize || !haveSizeFamily)
                return null;

            // The frame fields are applied after the loop, so the frame color and opacity keys may
            // come before FrameType. An empty FrameType means no frame, even if the other Frame
            // keys have values.
            if (!string.IsNullOrWhiteSpace(frameType))
            {
                Tuple<string, string> fType = _frameTypes.Find(s => s.Item1.Equals(frameType, StringComparison.InvariantCultureIgnoreCase));
                if (fType != null)
                {
                    // Creates the frame from the type name in _frameTypes. Opacity goes through
                    // its range-checked setter, and the colors go through the text converters.
                    EventListLabelFrame fr = (EventListLabelFrame)Activator.CreateInstance(Type.GetType(fType.Item2));
                    fr.Opacity = frameOpacity;
                    fr.BorderColorHtml = frameBorderColor;
                    fr.BackColorHtml = frameBackColor;
                    textFormat.Frame = fr;
                }
                else
                {
                    // An unrecognized FrameType rejects the whole string rather than dropping only
                    // the frame.
                    textFormat = null;
                }
            }
            // Effect attributes are discarded when no Effect name was given.
            if (textFormat != null && !string.IsNullOrEmpty(effectName))
            {
                EffectData effectData = new EffectData { Name = effectName };
                foreach (KeyValuePair<string, string> effectAttribute in effectAttributes)
                {
                    effectData.SetAttribute(effectAttribute.Key, effectAttribute.Value);
                }
                textFormat.Effect = effectData;
            }
            return textFormat;
        }


        #endregion

        /// <summary>
        /// Returns a new instance on each call, so callers may change it without affecting anyone
        /// else.
        /// </summary>
        public static TextFormat DefaultTextContentFormat
        {
            get
            {
                return new TextFormat("Arial",
                    36,
                    FontStyle.Bold,
                    Color.White,
                    ContentAlignment.MiddleCenter);
            }
        }

        #region ILevel Members
        /// <summary>
        /// Overridden only to add XmlIgnore, keeping the inherited name out of this format's XML.
        /// </summary>
        [XmlIgnore]
        public override string Name
        {
            get
            {
                return base.Name;
            }

            set
            {
                base.Name = value;
            }
        }
        #endregion

        /// <summary>
        /// Value equality over the formatting fields; Name and HasMigratedAutoSize are not
        /// compared. Two formats in different style modes are never equal, and within a mode only
        /// that mode's fields count. For example, a differing Style is ignored between two WPF-mode
        /// formats.
        /// </summary>
        public override bool Equals(object obj)
        {
            TextFormat level = obj as TextFormat;
            if (level == null)
            {
                return false;
            }
            if (this == obj)
            {
                return true;
            }
            if(this.FamilyName!=level.FamilyName)
            {
                return false;
            }
            if (this.SizeInPoints != level.SizeInPoints)
            {
                return false;
            }
            if (IsUsingGdiStyle() != level.IsUsingGdiStyle())
            {
                return false;
            }
            if (IsUsingGdiStyle())
            {
                if (!this.Style.Equals(level.Style))
                {
                    return false;
                }
            }
            else
            {
                if (!string.Equals(WpfStretch, level.WpfStretch))
                {
                    return false;
                }
                if (!string.Equals(WpfStyle, level.WpfStyle))
                {
                    return false;
                }
                if (!string.Equals(WpfWeight, level.WpfWeight))
                {
                    return false;
                }
                if (!string.Equals(WpfDecorations, level.WpfDecorations))
                {
                    return false;
                }
            }
            if (!this.ForeColor.Equals(level.ForeColor))
            {
                return false;
            }
            if (this.Alignment != level.Alignment)
            {
                return false;
            }

            // Two null frames count as equal. When this frame is set, the frame's own Equals
            // decides, and it returns false for a null on the other side.
            if ((this.Frame == null && level.Frame != null) || this.Frame?.Equals(level.Frame) == false)
            {
                return false;
            }
            if ((this.Effect == null && level.Effect != null) || this.Effect?.Equals(level.Effect) == false)
            {
                return false;
            }

            if (this.SizeBehavior != level.SizeBehavior)
                return false;
            if (this.VariableName != level.VariableName)
                return false;

            if (this.HasLeading != level.HasLeading)
                return false;
            if (this.Leading != level.Leading)
                return false;

            return true;
        }
        /// <summary>
        /// Mirrors Equals: the common fields are hashed together, then only the active style set is
        /// mixed in, so formats that Equals treats as equal hash equally.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = HashHelper.GetHashCode(new object[]
            {
                FamilyName, SizeInPoints,
                ForeColor,
                Alignment, SizeBehavior, VariableName, 
                Frame, Effect, HasLeading, Leading
            });
            if (!IsUsingGdiStyle())
            {
                return HashHelper.GetHashCode(hash, WpfStretch, WpfStyle, WpfWeight,
                    WpfDecorations);
            }
            return HashHelper.GetHashCode(
                hash,
                Style);
        }

        /// <summary>
        /// Copies every field from another TextFormat after BaseLevel has copied its own part. The
        /// cast throws if source is not a TextFormat.
        /// </summary>
        public override void Assign(object source)
        {
            if (this != source)
            {
                base.Assign(source);

                TextFormat srcFormat = (TextFormat)source;
                FamilyName = srcFormat.FamilyName;
                SizeInPoints = srcFormat.SizeInPoints;
                Style = srcFormat.Style;
                WpfStretch = srcFormat.WpfStretch;
                WpfStyle = srcFormat.WpfStyle;
                WpfWeight = srcFormat.WpfWeight;
                WpfDecorations = srcFormat.WpfDecorations;
                ForeColor = srcFormat.ForeColor;
                Alignment = srcFormat.Alignment;
                // Frame and Effect are deep-copied through Clone when Cloning is set; otherwise
                // both formats share the same objects.
                Frame = Cloning ? this.Clone(srcFormat.Frame) : srcFormat.Frame;
                Effect = Cloning ? this.Clone(srcFormat.Effect) : srcFormat.Effect;
                // Order matters here: the SizeBehavior setter forces HasMigratedAutoSize to true,
                // so the source's flag must be copied afterwards to take effect.
                SizeBehavior = srcFormat.SizeBehavior;
                HasMigratedAutoSize = srcFormat.HasMigratedAutoSize;
                VariableName = srcFormat.VariableName;
                HasLeading = srcFormat.HasLeading;
                Leading = srcFormat.Leading;
            }
        }
        /// <summary>
        /// Adds Frame and Effect, when present, to the base list of dependent items.
        /// </summary>
        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                List<ILevel> dependents = new List<ILevel>(base.DependentPersistentItems);
                if (Frame != null)
                    dependents.Add(Frame);
                if (Effect != null)
                    dependents.Add(Effect);
                return dependents;
            }
        }
        /// <summary>
        /// Prefix that marks effect keys in the property string.
        /// </summary>
        private const string EffectToken = "Effect";
    }

    /// <summary>
    /// Reduces a TextFormat to plain stretch, style, weight and decoration texts. In WPF mode the
    /// texts come from the WPF strings; otherwise they are derived from the GDI Style flags.
    /// </summary>
    public static class TextFormatUtil
    {
        /// <summary>
        /// GDI mode has no stretch, so the result is empty.
        /// </summary>
        public static string FontStretchTextFromTextFormat(TextFormat textFormat)
        {
            return textFormat.IsUsingGdiStyle() ? string.Empty : textFormat.WpfStretch;
        }

        /// <summary>
        /// In GDI mode only the Italic flag maps to text; any other flags give an empty string.
        /// </summary>
        public static string FontStyleTextFromTextFormat(TextFormat textFormat)
        {
            string text = string.Empty;
            if (textFormat.IsUsingGdiStyle())
            {
                if ((textFormat.Style & FontStyle.Italic) != 0)
                {
                    text = "Italic";
                }
            }
            else
            {
                text = textFormat.WpfStyle;
            }
            return text;
        }

        /// <summary>
        /// In GDI mode only the Bold flag maps to text.
        /// </summary>
        public static string FontWeightTextFromTextFormat(TextFormat textFormat)
        {
            string text = string.Empty;
            if (textFormat.IsUsingGdiStyle())
            {
                if ((textFormat.Style & FontStyle.Bold) != 0)
                {
                    text = "Bold";
                }
            }
            else
            {
                text = textFormat.WpfWeight;
            }
            return text;
        }

        /// <summary>
        /// In GDI mode, Strikeout and Underline become upper-case words joined by a space.
        /// Bold|Underline|Strikeout gives "STRIKETHROUGH UNDERLINE", and no such flags give an
        /// empty string.
        /// </summary>
        public static string TextDecorationsTextFromTextFormat(TextFormat textFormat)
        {
            string text;
            if (textFormat.IsUsingGdiStyle())
            {
                List<string> textDecorations = new List<string>();
                if ((textFormat.Style & FontStyle.Strikeout) != 0)
                {
                    textDecorations.Add("STRIKETHROUGH");
                }
                if ((textFormat.Style & FontStyle.Underline) != 0)
                {
                    textDecorations.Add("UNDERLINE");
                }
                text = string.Join(" ", textDecorations);
            }
            else
            {
                text = textFormat.WpfDecorations;
            }
            return text;
        }
    }
}

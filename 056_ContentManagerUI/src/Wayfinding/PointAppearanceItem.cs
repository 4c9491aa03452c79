/*
 * Lets a property grid show and edit how path points are drawn: marker shape, size, fill colour,
 * whether the fill follows the path colour, and frame colour and thickness. PointAppearanceItem
 * holds these six values and converts to and from the data-model PointAppearance.
 * PointAppearanceItemConverter supplies the grid's display text and an InstanceDescriptor for
 * designer serialization through the six-argument constructor. It also rebuilds an item from a
 * property dictionary, but refuses to parse typed text. PointAppearanceItemEditor opens a modal
 * WPF dialog seeded from the current item and, when the grid object allows it, from the path
 * colour. On confirmation it returns a new item; otherwise it returns the value it was given.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Drawing.Design;
using System.Reflection;
using System.Windows.Forms.Design;
using ContentManager.DataModel.Wayfinding;
using ContentManager.UI.Shared.Settings;
using ContentManager.UI.Settings;
using ContentManager.UI.Wpf.Wayfinding;
using ZalvaTro.Base;
using ZalvaTro.UtilWpf.ViewModels;
using static Logging;

namespace ContentManager.UI.Wayfinding
{
    /// <summary>
    /// These attributes attach the converter and the modal editor to the type for property-grid
    /// use.
    /// </summary>
    [TypeConverter(typeof(PointAppearanceItemConverter))]
    [Editor(typeof(PointAppearanceItemEditor), typeof(UITypeEditor))]
    class PointAppearanceItem
    {
        #region Instance Properties

        /// <summary>
        /// Shape None means no marker is drawn; the converter then shows "(None)".
        /// </summary>
        public bool HasShape => Shape != MarkerShape.None;
        /// <summary>
        /// Defaults for the parameterless constructor are CornflowerBlue fill and black frame, with
        /// Size and FrameThickness 0.
        /// </summary>
        public Color Color { get; set; } = Color.CornflowerBlue;
        public Color FrameColor { get; set; } = Color.Black;

        #endregion

        #region Constructors

        public PointAppearanceItem()
        {
        }

        /// <summary>
        /// The parameter order must match the type array and argument list in the converter's
        /// InstanceDescriptor code. If it does not, GetConstructor returns null and serialization
        /// falls through to the base converter.
        /// </summary>
        public PointAppearanceItem(MarkerShape shape, int size, Color color, bool colorIsPathColor,
            Color frameColor, int frameThickness)
        {
            Shape = shape;
            Size = size;
            Color = color;
            ColorIsPathColor = colorIsPathColor;
            FrameColor = frameColor;
            FrameThickness = frameThickness;
        }

        #endregion

        #region Instance Methods

        public MarkerShape Shape { get; set; }

        public int Size { get; set; }

        public bool ColorIsPathColor { get; set; }

        /// <summary>
        /// Converts this instance to a PointAppearance instance.
        /// </summary>
        public PointAppearance ToPointAppearance()
        {
            // Copies all six values; FromPointAppearance does the reverse.
            return new PointAppearance
            {
                Shape = Shape,
                Size = Size,
                Color = Color,
                ColorIsPathColor = ColorIsPathColor,
                FrameColor = FrameColor,
                FrameThickness = FrameThickness
            };
        }

        public int FrameThickness { get; set; }

        #endregion

        #region Object Overrides

        /// <summary>
        /// Equality compares all six values, and GetHashCode hashes the same six, so equal items
        /// hash alike.
        /// </summary>
        public override bool Equals(object obj)
        {
            PointAppearanceItem item = obj as PointAppearanceItem;
            if (item == null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            return (
                Color.Equals(item.Color) &&
                ColorIsPathColor.Equals(item.ColorIsPathColor) &&
                FrameColor.Equals(item.FrameColor) &&
                FrameThickness.Equals(item.FrameThickness) &&
                Shape.Equals(item.Shape) &&
                Size.Equals(item.Size)
                );
        }

        public override int GetHashCode()
        {
            return HashHelper.GetHashCode(Color, ColorIsPathColor, FrameColor, FrameThickness, Shape, Size);
        }

        public override string ToString()
        {
            // Only the shape name is returned; the converter's display text also adds the size.
            return Shape.ToString();
        }

        #endregion

        #region Public Static Methods

        /// <summary>
        /// Converts a PointAppearance instance to a PointAppearanceItem instance.
        /// </summary>
        public static PointAppearanceItem FromPointAppearance(PointAppearance pointAppearance)
        {
            // A null input yields an item with Shape None, so no marker is drawn, and every other
            // value stays at its default.
            if (pointAppearance == null)
            {
                return new PointAppearanceItem
                {
                    Shape = MarkerShape.None
                };
            }
            return new PointAppearanceItem(pointAppearance.Shape, pointAppearance.Size, pointAppearance.Color,
                pointAppearance.ColorIsPathColor, pointAppearance.FrameColor, pointAppearance.FrameThickness);
        }

        #endregion
    }

    class PointAppearanceItemConverter : System.ComponentModel.TypeConverter
    {
        #region Private Constants

        /// <summary>
        /// These keys must match the property names used as keys in the dictionary passed to
        /// CreateInstance.
        /// </summary>
        private const string ColorPropertyName = "Color";
        private const string ColorIsPathColorPropertyName = "ColorIsPathColor";
        private const string FrameColorPropertyName = "FrameColor";
        private const string FrameThicknessPropertyName = "FrameThickness";
        private const string ShapePropertyName = "Shape";
        private const string SizePropertyName = "Size";
        #endregion
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Text input is refused, so the value cannot be typed into the grid; editing goes
            // through the modal editor.
            if (sourceType == typeof(string))
            {
                return false;
            }

            return base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            // InstanceDescriptor support lets designer code recreate the item through its
            // constructor.
            if (destinationType == typeof(InstanceDescriptor))
            {
                return true;
            }

            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value,
            Type destinationType)
        {
            if (destinationType == null)
                throw new ArgumentNullException("destinationType");

            PointAppearanceItem item = value as PointAppearanceItem;
            if (item != null)
            {
                if (destinationType == typeof(string))
                {
                    // For a size of 8, the text is the shape name followed by ", Size=8".
                    if (item.HasShape)
                        return item.Shape.ToString() + ", Size=" + item.Size.ToString();
                    return "(None)";
                }
                if (destinationType == typeof(InstanceDescriptor))
                {
                    // Looks up the six-argument constructor by its exact parameter types.
                    ConstructorInfo ctor = typeof(PointAppearanceItem).GetConstructor(
                        new[] { typeof(MarkerShape), typeof(int), typeof(Color), typeof(bool), typeof(Color), typeof(int) });
                    if (ctor != null)
                    {
                        return new InstanceDescriptor(ctor, new object[] { item.Shape, item.Size, item.Color,
                            item.ColorIsPathColor, item.FrameColor, item.FrameThickness} );
                    }
                }
            }
            // Other values and target types are handled by the base converter.
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues)
        {
            if (propertyValues == null)
            {
                throw new ArgumentNullException("propertyValues");
            }

            object shape = propertyValues[ShapePropertyName];
            object size = propertyValues[SizePropertyName];
            object color = propertyValues[ColorPropertyName];
            object pathColor = propertyValues[ColorIsPathColorPropertyName];
            object frameColor = propertyValues[FrameColorPropertyName];
            object frameThickness = propertyValues[FrameThicknessPropertyName];

            // Shape is mandatory. Each other entry that is missing or has the wrong type is
            // ignored and keeps its default.
            if ((shape == null) || !(shape is MarkerShape))
            {
                throw new ArgumentException("PointAppearanceConverter: PropertyValueInvalidEntry");
            }
            PointAppearanceItem item = new PointAppearanceItem
            {
                Shape = (MarkerShape)shape
            };
            if (size is int)
            {
                int intSize = (int)size;
                item.Size = intSize;
            }
            if (color is Color)
            {
                Color typedColor = (Color)color;
                item.Color = typedColor;
            }
            if (pathColor is bool)
            {
                bool typedPathColor = (bool)pathColor;
                item.ColorIsPathColor = typedPathColor;
            }
            if (frameColor is Color)
            {
                Color typedFrameColor = (Color)frameColor;
                item.FrameColor = typedFrameColor;
            }
            if (frameThickness is int)
            {
                int typedFrameThickness = (int)frameThickness;
                item.FrameThickness = typedFrameThickness;
            }

            return item;
        }

        /// <summary>
        /// Tells the grid that CreateInstance may be used to rebuild the item.
        /// </summary>
        public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            // The item is not expanded into sub-properties in the grid.
            return false;
        }
    }

    class PointAppearanceItemEditor : UITypeEditor
    {
        #region Public Constructors

        public PointAppearanceItemEditor()
        {
        }

        #endregion
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // Modal style makes the grid show a button that opens the dialog.
            return UITypeEditorEditStyle.Modal;
        }
        public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, System.IServiceProvider provider, object value)
        {
            if (provider != null)
            {
                IWindowsFormsEditorService editorService = (IWindowsFormsEditorService)
                    provider.GetService(typeof(IWindowsFormsEditorService));

                if (editorService != null)
                {
                    // ShowFromWinForms takes a WinForms Control as the dialog's owner, so the
                    // editor service must itself be a Control.
                    System.Windows.Forms.Control winFormsEditorService = editorService as System.Windows.Forms.Control;
                    if (winFormsEditorService != null)
                    {
                        Wpf.Wayfinding.PointAppearanceDialog paDialog = new Wpf.Wayfinding.PointAppearanceDialog(new UserSettings());

                        PointAppearanceItem paItem = value as PointAppearanceItem;
                        // A value that is not a PointAppearanceItem leaves the dialog's own
                        // initial values.
                        if (paItem != null)
                        {
                            paDialog.ViewModel.Shape = paItem.Shape;
                            paDialog.ViewModel.Size = paItem.Size;
                            // Colours are converted with ColorUtil between System.Drawing and the
                            // view model's colour type, both going in and coming back.
                            paDialog.ViewModel.Color = ColorUtil.Convert(paItem.Color);
                            paDialog.ViewModel.ColorIsPathColor = paItem.ColorIsPathColor;
                            paDialog.ViewModel.FrameColor = ColorUtil.Convert(paItem.FrameColor);
                            paDialog.ViewModel.FrameThickness = paItem.FrameThickness;
                        }

                        SetContextualPathColor(paDialog, context);

                        // Only an explicit true result replaces the value; any other result
                        // returns the original unchanged.
                        if (paDialog.ShowFromWinForms(winFormsEditorService) == true)
                        {
                            value = new PointAppearanceItem(paDialog.ViewModel.Shape, paDialog.ViewModel.Size,
                                ColorUtil.Convert(paDialog.ViewModel.Color),
                                paDialog.ViewModel.ColorIsPathColor,
                                ColorUtil.Convert(paDialog.ViewModel.FrameColor),
                                paDialog.ViewModel.FrameThickness);
                        }
                    }
                    else
                    {
                        Logger.Error(
                            "PointAppearanceItemEditor.EditValue: Needed EditorService to be a Control, but it was of type " +
                            editorService.GetType());
                    }
                }
                else
                {
                    Logger.Error("PointAppearanceItemEditor.EditValue: EditorService is null.");
                }
            }
            // Also returns the original value when the provider or editor service is missing.
            return value;
        }

        void SetContextualPathColor(Wpf.Wayfinding.PointAppearanceDialog paDialog, System.ComponentModel.ITypeDescriptorContext context)
        {
            // The path colour is set only when the grid's instance is a SettingsDescriptor with a
            // view model; otherwise the dialog keeps its own.
            SettingsDescriptor settingsDescriptor = context.Instance as SettingsDescriptor;
            if (settingsDescriptor != null && settingsDescriptor.ViewModel != null)
            {
                paDialog.PathColor = ColorUtil.Convert(settingsDescriptor.ViewModel.PathColor);
            }
        }
    }
}

/*
 * Describes the chart layout properties offered in the property panel: background color, title,
 * subtitle, base font and legend, grouped under three category headings. Each PropertySpec names
 * the property it edits, its data type, its category and the editor view type. The specs are built
 * as field initializers. The constructor then attaches editor arguments taken from the layout
 * settings and fixes their order in _specs, which PropertySpecs hands to the CustomDescriptor
 * base.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using ContentManager.UI.Shared.ComponentModel;
using ContentManager.UI.ViewModels;
using ContentManager.UI.ViewModels.LiveData;
using ContentManager.UI.ViewModels.PropertyPanel;
using ContentManager.UI.Wpf.PropertyPanel;

namespace ContentManager.UI.Wpf.Charts
{
    public class LayoutDescriptor : CustomDescriptor
    {
        private const string CategoryAppearance = "Appearance";
        private const string CategoryBaseFont = "Base Font";
        private const string CategoryLegend = "Legend";
        /// <summary>
        /// Ordered list of the specs, filled once in the constructor and returned as-is by
        /// PropertySpecs.
        /// </summary>
        private readonly PropertySpec[] _specs;
        /// <summary>
        /// Defaults to Transparent; CustomColorConverter converts the Color value and
        /// ColorChoiceView edits it, with the user settings supplied later as editor arguments.
        /// </summary>
        private readonly PropertySpec _backgroundColorSpec =
            new PropertySpec(
                name: "BackgroundColor",
                dataType: typeof(Color),
                description: "Background Color",
                defaultValue: Color.Transparent,
                converterType: typeof(CustomColorConverter),
                categoryNew: CategoryAppearance,
                editorTypeNew: typeof(ColorChoiceView),
                category: null, editorType: null);
        private readonly PropertySpec _titleSpec =
            new PropertySpec(
                name: "ChartTitle",
                dataType: typeof(string),
                categoryNew: CategoryAppearance,
                description: "Title",
                editorTypeNew: typeof(FixedStringPropertyView),
                category: null, defaultValue: null, editorType: null, converterType: null);
        private readonly PropertySpec _subtitleSpec =
            new PropertySpec(
                name: "ChartSubtitle",
                dataType: typeof(string),
                categoryNew: CategoryAppearance,
                description: "Subtitle",
                editorTypeNew: typeof(FixedStringPropertyView),
                category: null, defaultValue: null, editorType: null, converterType: null);
        /// <summary>
        /// The default is a fresh FontInfo instance; its editor also gets constructor-supplied
        /// arguments.
        /// </summary>
        private readonly PropertySpec _fontSpec =
            new PropertySpec(
                name: "BaseFont",
                dataType: typeof(FontInfo),
                defaultValue: new FontInfo(),
                categoryNew: CategoryBaseFont,
                editorTypeNew: typeof(FontPropertyView),
                category: null, description: null, editorType: null, converterType: null);
        /// <summary>
        /// The name comes from the shared DescriptorPropertyNames constant, so the view model side
        /// and this descriptor use the same property name.
        /// </summary>
        private readonly PropertySpec _legendSpec =
            new PropertySpec(
                name: ContentManager.UI.ViewModels.Charts.DescriptorPropertyNames.LegendPropertyName,
                dataType: typeof(ChartLegendInfo),
                categoryNew: CategoryLegend,
                editorTypeNew: typeof(ChartLegendView),
                category: null, description: null, defaultValue: null, editorType: null, converterType: null);


        /// <summary>
        /// settings?.Context keeps the base call from dereferencing null, so a null settings
        /// reaches the check below and throws ArgumentNullException instead of
        /// NullReferenceException.
        /// </summary>
        public LayoutDescriptor(LayoutSettings settings) : base(settings?.Context)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }
            
            // Editor arguments are set here rather than in the initializers because they depend on
            // the settings passed in.
            this._backgroundColorSpec.EditorTypeNewArgs = [settings.UserSettings];
            // The font editor receives the user settings plus the flags false and true, in that
            // order; what they mean lies with FontPropertyView.
            this._fontSpec.EditorTypeNewArgs = [settings.UserSettings, false, true];
            
            // PropertySpecs yields the specs in this order.
            this._specs =
            [
                this._backgroundColorSpec,
                this._titleSpec,
                this._subtitleSpec,
                this._fontSpec,
                this._legendSpec
            ];
        }

        public override IEnumerable<PropertySpec> PropertySpecs => this._specs;
    }
}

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
    /// <summary>
    /// Supplies the property panel with the chart layout's editable properties, grouped by
    /// category.
    /// </summary>
    public class LayoutDescriptor : CustomDescriptor
    {
        private const string CategoryAppearance = "Appearance";
        private const string CategoryBaseFont = "Base Font";
        private const string CategoryLegend = "Legend";
        private readonly PropertySpec[] _specs;
        private readonly PropertySpec _backgroundColorSpec =
            new PropertySpec(
                name: "BackgroundColor",
                propertyType: typeof(Color),
                displayName: "Background Color",
                defaultValue: Color.Transparent,
                converterType: typeof(CustomColorConverter),
                category: CategoryAppearance,
                editorType: typeof(ColorChoiceView));
        private readonly PropertySpec _titleSpec =
            new PropertySpec(
                name: "ChartTitle",
                category: CategoryAppearance,
                displayName: "Title",
                editorType: typeof(FixedStringPropertyView));
        private readonly PropertySpec _subtitleSpec =
            new PropertySpec(
                name: "ChartSubtitle",
                category: CategoryAppearance,
                displayName: "Subtitle",
                editorType: typeof(FixedStringPropertyView));
        private readonly PropertySpec _fontSpec =
            new PropertySpec(
                name: "BaseFont",
                defaultValue: new FontInfo(),
                category: CategoryBaseFont,
                editorType: typeof(FontPropertyView));
        private readonly PropertySpec _legendSpec =
            new PropertySpec(
                name: nameof(LayoutViewModel.Legend),
                category: CategoryLegend,
                editorType: typeof(ChartLegendView));


        /// <summary>
        /// settings?.Context lets the null check below throw ArgumentNullException instead of
        /// failing inside the base constructor.
        /// </summary>
        public LayoutDescriptor(LayoutSettings settings) : base(settings?.Context)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }
            
            // The editor views are built with these arguments, so the settings must be assigned
            // before the panel creates editors.
            this._backgroundColorSpec.EditorTypeNewArgs = [settings.UserSettings];
            this._fontSpec.EditorTypeNewArgs = [settings.UserSettings, false, true];
            
            // This order is the order the property panel lists the properties.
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

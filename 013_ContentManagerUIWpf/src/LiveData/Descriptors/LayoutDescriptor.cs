/*
 * Base for the layout property descriptors: defines shared specs for background color, background
 * image, busy background image and margins, and fills in their editor arguments from
 * LayoutSettings. Each spec is an instance field, so every descriptor owns its own PropertySpec
 * objects, and a subclass can change one after this constructor runs without affecting other
 * descriptors. Subclasses pick which of these specs, plus their own, to expose through
 * PropertySpecs.
 */
using System;
using ContentManager.DataModel;
using ContentManager.UI.Shared;
using ContentManager.UI.Shared.ComponentModel;
using ContentManager.UI.ViewModels;
using ContentManager.UI.ViewModels.DynamicUrls;
using ContentManager.UI.ViewModels.LiveData;
using ContentManager.UI.ViewModels.PropertyPanel;
using ContentManager.UI.Wpf.PropertyPanel;
using System.Collections.Generic;
using System.Drawing;

namespace ContentManager.UI.Wpf.LiveData.Descriptors
{
    public abstract class LayoutDescriptor : CustomDescriptor
    {
        protected const string CategoryLayout = "Layout";

        /// <summary>
        /// Private, so subclasses file their own specs under CategoryLayout, CategoryMargin or
        /// category names of their own.
        /// </summary>
        private const string CategoryBackground = "Background";
        protected const string CategoryMargin = "Margin";

        protected readonly PropertySpec BackgroundUrlSpec = new PropertySpec("Background Image", typeof(DynamicUrl), CategoryLayout, "Image", categoryNew: CategoryBackground, editorTypeNew: typeof(ImagePropertyView), defaultValue: null, editorType: null, converterType: null);
        protected readonly PropertySpec BusyBackgroundUrlSpec = new PropertySpec("Busy Background Image", typeof(DynamicUrl), CategoryLayout, "Loading Image", categoryNew: CategoryBackground, editorTypeNew: typeof(ImagePropertyView), defaultValue: null, editorType: null, converterType: null);
        protected readonly PropertySpec BackgroundColorSpec = new PropertySpec("Background Color", typeof(Color), CategoryLayout, "Color", categoryNew: CategoryBackground, converterType: typeof(CustomColorConverter), editorTypeNew: typeof(ColorChoiceView), defaultValue: Color.Transparent, editorType: null);
        protected readonly PropertySpec MarginsSpec = new PropertySpec("Margins", typeof(MarginsInfo), CategoryLayout, categoryNew: CategoryMargin, editorTypeNew: typeof(MarginsView), description: null, defaultValue: null, editorType: null, converterType: null);

        /// <summary>
        /// The base call runs before the null check below, so settings?.Context keeps that argument
        /// from dereferencing a null settings.
        /// </summary>
        protected LayoutDescriptor(LayoutSettings settings)
            : base(settings?.Context)
        {
            if (settings is null) throw new ArgumentNullException(nameof(settings));

            this.BackgroundUrlSpec.AddAttribute(new DynamicUrlPropertiesAttribute()
            {
                ContentTypes = new List<Type>() { typeof(ImageContent) },
                EditorCaption = "Select Background Image",
            });
            // Both image specs get the same three editor arguments in this order: server URL,
            // content creator, user settings; each spec gets its own array.
            this.BackgroundUrlSpec.EditorTypeNewArgs = new object[]
            {
                settings.ZalvatroCloudServerUrl,
                settings.ContentCreator,
                settings.UserSettings,
            };

            this.BusyBackgroundUrlSpec.AddAttribute(new DynamicUrlPropertiesAttribute()
            {
                ContentTypes = new List<Type>() { typeof(ImageContent) },
                EditorCaption = "Select Busy Background Image",
            });
            this.BusyBackgroundUrlSpec.EditorTypeNewArgs = new object[]
            {
                settings.ZalvatroCloudServerUrl,
                settings.ContentCreator,
                settings.UserSettings
            };

            this.BackgroundColorSpec.EditorTypeNewArgs = new object[] { settings.UserSettings };

            // Defaults to { false }; ControlPanelLayoutDescriptor and WeatherLayoutDescriptor
            // overwrite it with { true } in their constructors, which run after this one.
            this.MarginsSpec.EditorTypeNewArgs = new object[] { false };
        }
    }
}

/*
 * Builds the property panel description of a layout field. Each property spec names its category,
 * default value and view type, and the specs are arranged into the ordered list the panel shows.
 * SetFieldMediator is the entry point: it creates a descriptor from the band's settings and the
 * field's permissions, and hides Anchor and Alignment where the band or field does not support
 * them. It then attaches a FieldMediator linking the descriptor, the field view model and the
 * band's panel. Fields that cannot edit text get the same list without the text spec.
 */
using ContentManager.DataModel;
using ContentManager.UI.ViewModels.LiveData;
using ContentManager.UI.ViewModels.LiveData.Fields;
using ContentManager.UI.Shared.ComponentModel;
using ContentManager.UI.ViewModels.PropertyPanel;
using ContentManager.UI.Wpf.PropertyPanel;
using ZalvaTro.UtilWpf.ViewModels.Fonts;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace ContentManager.UI.Wpf.LiveData;

/// <summary>
/// Registers the spec-collection provider, so type descriptors for FieldDescriptor come from it
/// rather than from plain reflection.
/// </summary>
[TypeDescriptionProvider(typeof(PropertySpecCollectionTypeDescriptionProvider<FieldDescriptor>))]
public class FieldDescriptor : CustomDescriptor
{
    private const string CategoryAppearance = "Appearance";
    private const string CategoryLayout = "Layout";
    private const string CategoryText = "Text";
    /// <summary>
    /// Effects share the Appearance category and therefore group with the frame setting.
    /// </summary>
    private const string CategoryEffects = CategoryAppearance;
    private const string CategoryAdvanced = "Advanced";

    /// <summary>
    /// Chosen once in the constructor. The spec instances are instance fields, so editor arguments
    /// set on one descriptor do not reach another field's descriptor.
    /// </summary>
    private readonly PropertySpec[] _specs;
    private readonly PropertySpec _locationSpec = new PropertySpec("Location", null, null, null, PointAggregator.Empty, null, null, CategoryLayout, typeof(PointPropertyView));
    private readonly PropertySpec _sizeSpec = new PropertySpec("Size", typeof(SizeAggregator), null, null, SizeAggregator.Empty, null, null, CategoryLayout, typeof(SizePropertyView));
    private readonly PropertySpec _alignFunctionsSpec = new PropertySpec("Align Functions", null, null, null, null, null, null, CategoryLayout, typeof(AlignButtonsView));
    private readonly PropertySpec _textSpec = new PropertySpec("TextProperty", null, null, null, null, null, null, CategoryText, typeof(TextPropertyView));
    private readonly PropertySpec _sizeBehaviorSpec = new PropertySpec("Size Behavior", null, null, "Size Behavior", TextSizeBehavior.AutoSizeToFit, null, null, CategoryText, typeof(SizeBehaviorComboboxView));
    private readonly PropertySpec _alignmentSpec = new PropertySpec("Alignment", null, null, null, ContentAlignment.TopLeft, null, null, CategoryText, typeof(AlignmentView));
    private readonly PropertySpec _effectSpec = new PropertySpec("Effect", typeof(EffectDataInfo), CategoryEffects, "Effects", new EffectDataInfo(), null, null, CategoryAppearance, typeof(EffectsPropertyView));
    private readonly PropertySpec _fontSpec = new PropertySpec("Font", null, null, null, new FontInfo(), null, null, CategoryText, typeof(FontPropertyView));
    private readonly PropertySpec _frameSpec = new PropertySpec("Frame", null, null, null, new FieldFrameInfo() { FrameType = FieldFrameType.None }, null, null, CategoryAppearance, typeof(FrameView));
    private readonly PropertySpec _leadingSpec = new PropertySpec("Leading", null, null, "Leading        ", null, null, null, CategoryText, typeof(DoublePropertyView));
    private readonly PropertySpec _anchorSpec = new PropertySpec("Anchor", null, null, null, AnchorStyles.Bottom | AnchorStyles.Left, null, null, CategoryAdvanced, typeof(FieldAnchorView));
    private readonly PropertySpec _textFormatVariableSpec = new PropertySpec("Text Format Variable", null, null, "Format Variable", null, null, null, CategoryAdvanced, typeof(MaxLengthStringPropertyView), new object[] { 50 });
    private readonly PropertySpec _labelSpec = new PropertySpec("Label", null, null, "Label", null, null, null, CategoryAdvanced, typeof(MaxLengthStringPropertyView), new object[] { 50 });
    private readonly PropertySpec _fieldFunctionsSpec = new PropertySpec("Field Functions", null, null, null, null, null, null, CategoryAdvanced, typeof(AdvancedButtonsView));

    /// <summary>
    /// Private, so descriptors are created through SetFieldMediator. The base call uses
    /// settings?.Context so that the null check below throws ArgumentNullException rather than
    /// failing inside the base call.
    /// </summary>
    private FieldDescriptor(LayoutSettings settings, bool canEditText, bool allowGrowText, List<FontFamilyExtended> customFonts)
        : base(settings?.Context)
    {
        if (settings == null)
        {
            throw new ArgumentNullException(nameof(settings));
        }

        // Field initializers cannot read constructor parameters, so the editor arguments that
        // depend on the band and the user settings are filled in here for each instance.
        _sizeBehaviorSpec.EditorTypeNewArgs = new object[] { allowGrowText };
        _effectSpec.EditorTypeNewArgs = new object[] { settings.UserSettings };
        _fontSpec.EditorTypeNewArgs = new object[] { settings.UserSettings, true, false, customFonts };
        _frameSpec.EditorTypeNewArgs = new object[] { settings.UserSettings };
        // The two lists differ only by _textSpec, and all other specs keep the same order.
        if (canEditText)
        {
            _specs = new[]
            {
                _locationSpec,
                _sizeSpec,
                _alignFunctionsSpec,
                _textSpec,
                _fontSpec,
                _leadingSpec,
                _alignmentSpec,
                _sizeBehaviorSpec,
                _frameSpec,
                _effectSpec,
                _textFormatVariableSpec,
                _labelSpec,
                _anchorSpec,
                _fieldFunctionsSpec
            };
        }
        else
        {
            _specs = new[]
            {
                _locationSpec,
                _sizeSpec,
                _alignFunctionsSpec,
                _fontSpec,
                _leadingSpec,
                _alignmentSpec,
                _sizeBehaviorSpec,
                _frameSpec,
                _effectSpec,
                _textFormatVariableSpec,
                _labelSpec,
                _anchorSpec,
                _fieldFunctionsSpec
            };
        }
    }

    public override IEnumerable<PropertySpec> PropertySpecs => _specs;

    internal static void SetFieldMediator(FieldEditorViewModel viewModel, ViewModels.LiveData.Messages.CreateFieldsMessage message, List<FontFamilyExtended> customFonts)
    {
        // Text-edit permission selects the spec list, and the band's AllowGrowText becomes the
        // size behavior editor's argument.
        var descriptor = new FieldDescriptor(message.BandViewModel.Settings, viewModel.Permissions.CanEditText, message.BandViewModel.AllowGrowText, customFonts);
        // Both lists contain the Anchor and Alignment specs, which the null-forgiving lookups rely
        // on. Anchor follows CanAnchorItems, and Alignment is hidden for custom images.
        descriptor.PropertySpecByName("Anchor")!.IsBrowsable = message.BandViewModel.CanAnchorItems;
        descriptor.PropertySpecByName("Alignment")!.IsBrowsable = !viewModel.IsCustomImage;
        // The mediator is assigned only after spec visibility is set.
        viewModel.Mediator = new FieldMediator(descriptor, viewModel, message.BandViewModel.Panel);
    }
}

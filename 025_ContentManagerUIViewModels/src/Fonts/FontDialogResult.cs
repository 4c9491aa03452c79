/*
 * A snapshot of a FontChooserViewModel taken at construction: the string forms of its font choice,
 * plus its effect as EffectData. Later changes to the view model do not affect it.
 */
using ContentManager.DataModel;

namespace ContentManager.UI.ViewModels.Fonts;

public class FontDialogResult
{
    public FontDialogResult(FontChooserViewModel fcvm)
    {
        SelectedFontFamilyString = fcvm.SelectedFontFamilyString;
        SelectedFontSize = fcvm.SelectedFontSize;
        SelectedFontStretchString = fcvm.SelectedFontStretchString;
        SelectedFontStyleString = fcvm.SelectedFontStyleString;
        SelectedFontWeightString = fcvm.SelectedFontWeightString;
        SelectedTextDecorationsString = fcvm.SelectedTextDecorationsString;

        fcvm.EffectViewModel.GetSelectedEffectData(out var name, out var attributes);
        // A null or empty name, which the chooser returns when no effect is selected, leaves
        // EffectData null.
        EffectData = !string.IsNullOrEmpty(name)
            ? new EffectData { Name = name!, Attributes = attributes! }
            : null;
    }

    public string? SelectedFontFamilyString { get; }
    public int SelectedFontSize { get; }
    public string? SelectedFontStretchString { get; }
    public string? SelectedFontStyleString { get; }
    public string? SelectedFontWeightString { get; }
    public string? SelectedTextDecorationsString { get; }
    public EffectData? EffectData { get; }
}

/*
 * Edits a clock field: a date built-in whose text is shaped by one date-format converter picked
 * from a list. The constructor fills Items with the suggested formats, each shown as a sample
 * rendering of a single captured moment, then sets a DateBuiltin and selects the first format.
 * Picking an item installs a matching DateTextConverter inside an undo transaction. When Builtin
 * or TextConverters change, the handler re-evaluates the built-in text, applies the converters,
 * and syncs SelectedItem back, adding a list entry for any format not yet present.
 */
using System.Collections.ObjectModel;
using ContentManager.DataModel;
using ContentManager.UI.Shared.ComponentModel;
using ContentManager.UI.ViewModels.PropertyPanel;
using ZalvaTro.Download.LiveData;
using Signage;

namespace ContentManager.UI.ViewModels.LiveData.Fields;
public class ClockFieldEditorViewModel : BuiltinFieldEditorViewModel
{
    public ObservableCollection<ClockFormatItem> Items { get; } = new ObservableCollection<ClockFormatItem>();
    private ClockFormatItem? _selectedItem;
    /// <summary>
    /// Captured once, so every sample display, including those added later, renders the same
    /// instant.
    /// </summary>
    private readonly string _now = DateTime.Now.ToString();

    public ClockFieldEditorViewModel(LayoutSettings settings) : base(settings)
    {
        Permissions.CanConvertText = false;
        Permissions.CanSetBuiltin = false;
        Permissions.CanSetClock = true;
        Permissions.CanSetPagination = false;

        DateTextConverter converter = new();
        foreach (string format in DateTextConverter.SuggestedFormats)
        {
            converter.Format = format;
            Items.Add(new ClockFormatItem
            {
                Format = format,
                Display = converter.Converted(_now, settings.Context)
            });
        }

        // Attached before Builtin is set below, so that assignment already fills Text.
        PropertyChanged += This_PropertyChanged;

        Builtin = new DateBuiltin();
        // Requires SuggestedFormats to yield at least one format; an empty list makes this index
        // throw.
        SelectedItem = Items[0];
    }

    /// <summary>
    /// Text comes from the evaluated built-in plus converters, so the base class must not replace
    /// it with the description.
    /// </summary>
    protected override bool SetDescription => false;

    public override FreeFormItemData ItemData
    {
        get
        {
            ClockFieldData result = new();
            AssignToItemData(result);
            return result;
        }
    }

    /// <summary>
    /// Kept out of mediator and undo tracking; the undoable change is the TextConverters assignment
    /// made inside the transaction.
    /// </summary>
    [MediatorIgnoreProperty]
    [UndoIgnoreProperty]
    public ClockFormatItem? SelectedItem
    {
        get => _selectedItem;
        set
        {
            if (Set(ref _selectedItem, value))
            {
                ExecuteUndoTransaction(() =>
                {
                    // A null selection removes all converters; otherwise exactly one
                    // DateTextConverter with the chosen format replaces any existing list.
                    TextConverters = value is null ? null : new[] { new DateTextConverter { Format = value.Format } };
                }, "Set Clock Format");
            }
        }
    }

    private void This_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName.Equals(nameof(Builtin)) || e.PropertyName.Equals(nameof(TextConverters)))
        {
            if (Builtin is not null)
            {
                // The built-in is evaluated against a new LiveDataContainer for the layout
                // context, and the converters are then applied to that raw text.
                string text = Signage.Settings.DownloadService.LiveDataEvaluator.FieldDataBuiltinText(
                    Builtin, new LiveDataContainer(Settings.Context));
                Text = TextConverterUtil.ConvertedText(text, TextConverters, Settings.Context);
            }
        }

        if (e.PropertyName.Equals(nameof(TextConverters)))
        {
            // Only the first converter is inspected, and only a DateTextConverter drives the
            // selection.
            if (TextConverters?.Any() == true)
            {
                TextConverter converter = TextConverters.First();
                if (converter is DateTextConverter dtc)
                {
                    ClockFormatItem? item = Items.FirstOrDefault(i => i.Format.Equals(dtc.Format));
                    // A format that did not come from the suggestions, for example one loaded from
                    // saved data, gets its own entry so it can still be shown as selected.
                    if (item is null)
                    {
                        item = new ClockFormatItem
                        {
                            Format = dtc.Format,
                            Display = dtc.Converted(_now, Settings.Context)
                        };
                        Items.Add(item);
                    }
                    SelectedItem = item;
                }
            }
        }
    }
}

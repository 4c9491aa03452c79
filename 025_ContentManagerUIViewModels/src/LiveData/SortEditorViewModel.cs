/*
 * Edits the sort rules of a live-data list as ordered field or expression rows, converting to and
 * from EventListSortRule through SortRules. IsSorting switches between sorting and shuffling, and
 * ShuffleProperties reads and writes the same flag. Adding an expression row is one undoable step.
 */
using CommunityToolkit.Mvvm.Input;
using ContentManager.DataModel;
using ContentManager.UI.ViewModels.LiveData.Fields;
using System.Collections.Generic;

namespace ContentManager.UI.ViewModels.LiveData;

public class SortEditorViewModel : DistinctFieldsViewModel<FieldItemSortViewModel>
{
    private bool _isSorting = true;

    public SortEditorViewModel(LayoutSettings settings)
        : base(settings)
    {
        ChangeSortCommand = new RelayCommand<FieldItemSortViewModel>(ChangeSort);
    }

    protected override FieldItemSortViewModel CreateField()
    {
        return new FieldItemSortViewModel(Settings);
    }

    public IEnumerable<EventListSortRule> SortRules
    {
        get
        {
            // While sorting is off the rows are kept but the result is empty.
            var result = new List<EventListSortRule>();

            if (IsSorting)
            {
                foreach (var @field in Fields)
                {
                    var data = new EventListSortRule
                    {
                        Order = @field.IsAscending ? EventListSortOrder.Ascending : EventListSortOrder.Descending
                    };

                    // Expression rows become markup with trimmed text; field rows keep their name
                    // as typed.
                    if (@field.ItemType == FieldItemType.Expression)
                    {
                        data.MarkupData = new FreeFormMarkupData
                        {
                            Text = @field.Text?.Trim()
                        };
                    }
                    else
                    {
                        data.FieldName = @field.Text;
                    }

                    result.Add(data);
                }
            }

            return result;
        }
        set
        {
            // Existing rows go first, so null or an empty list leaves no rows; IsSorting is not
            // changed here.
            Fields.Clear();

            if (value is not null)
            {
                foreach (var @field in value)
                {
                    // A rule with markup becomes an expression row whose text comes from the
                    // markup, falling back to FieldName when that text is null.
                    var viewModel = new FieldItemSortViewModel(Settings)
                    {
                        IsAscending = @field.Order is EventListSortOrder.Ascending,
                        ItemType = @field.MarkupData is null ? FieldItemType.Field : FieldItemType.Expression,
                        Text = ((FreeFormTextData?)@field.MarkupData)?.Text ?? @field.FieldName
                    };

                    Fields.Add(viewModel);
                }
            }
        }
    }

    public ShuffleProperties ShuffleProperties
    {
        // Reading returns null while sorting and a new instance otherwise; writing non-null turns
        // sorting off, and null turns it on.
        get { return IsSorting ? null : new ShuffleProperties(); }
        set { IsSorting = value is null; }
    }

    public bool IsSorting
    {
        get { return _isSorting; } 
        set { Set(ref _isSorting, value); }
    }

    protected override void AddExpression()
    {
        // The transaction records the add as one entry in the shared undo history, labelled by the
        // last argument.
        ExecuteUndoTransaction(() =>
        {
            var viewModel = new FieldItemSortViewModel(Settings)
            {
                ItemType = FieldItemType.Expression
            };

            Add(viewModel);
        },
        "Add Sort Expression");
    }

    public IRelayCommand ChangeSortCommand
    {
        get;
    }

    private void ChangeSort(FieldItemSortViewModel? field)
    {
        field.IsAscending = !field.IsAscending;
    }
}

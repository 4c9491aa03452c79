/*
 * Holds one chart field's display name, source field name and a hover flag, and converts to and
 * from a ChartField data object. The Field getter builds a new ChartField from both names on each
 * read. Its init accessor copies both names back, leaving them null when given null.
 */
using ContentManager.DataModel;
using ContentManager.UI.ViewModels.LiveData;
using ZalvaTro.Base;

namespace ContentManager.UI.ViewModels.Charts;

public partial class FieldViewModel : LayoutViewModelBase, IHoverFieldViewModel
{
    #region Fields

    private string? _name;
    private readonly string? _fieldName;
    private bool _isHovered;
    
    #endregion

    #region Constructors

    public FieldViewModel(LayoutSettings settings) : base(settings) {}
    
    #endregion

    #region Properties

    public string? Name
    {
        get => _name;
        set => Set(ref _name, value.AsNullIfWhiteSpace());
    }
    
    public string? FieldName
    {
        get => _fieldName;
        // FieldName is init-only, so it can be assigned only while the object is being created,
        // either directly or through the Field initializer below.
        init => Set(ref _fieldName, value.AsNullIfWhiteSpace());
    }

    [UndoIgnoreProperty]
    public bool IsHovered
    {
        get => _isHovered;
        set => Set(ref _isHovered, value);
    }
    
    #endregion
}

public partial class FieldViewModel
{
    #region Properties

    public ChartField Field
    {
        get => new()
        {
            Name = Name,
            FieldName = FieldName
        };
        init
        {
            Name = value?.Name;
            FieldName = value?.FieldName;
        }
    }
        
    #endregion
}

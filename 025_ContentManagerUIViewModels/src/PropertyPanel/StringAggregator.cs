using ContentManager.UI.ViewModels.LiveData.Fields;
using System;

namespace ContentManager.UI.ViewModels.PropertyPanel;

/// <summary>
/// Used to combine the values of multiple StringPropertyViewModels together so the UI can show them as a common value or as a unique text
/// string depending on if all of the controls are all identical or not.
/// </summary>
public class StringAggregator: BaseAggregator
{
    /// <summary>
    /// Keeps the last text even when the values differ; Text hides it then, but Aggregate and
    /// Update compare against it.
    /// </summary>
    string _textString;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="controlText"></param>
    /// <param name="allSelectedEqual"></param>
    public StringAggregator(string controlText = "", bool allSelectedEqual = true)
    {
        _textString = controlText;
        AllSelectedHaveEqualValue = allSelectedEqual;
    }

    /// <summary>
    /// The current text string.
    /// </summary>
    public string Text
    {
        // Mixed values read as empty so the control shows no misleading shared text.
        get { return AllSelectedHaveEqualValue ? _textString : string.Empty; }
        set
        {
            _textString = value;
            // Setting the text from the UI makes every selected item share it, so the mixed state
            // ends.
            AllSelectedHaveEqualValue = true;
            PartChanged();
        }
    }

    /// <summary>
    /// If <see langword="true"/>, than all values are the same. Otherwise, at least one of the values is different.
    /// </summary>
    public bool AllSelectedHaveEqualValue { get; private set; }

    public IFieldsRetriever? Retriever { get; set; }

    /// <inheritdoc />
    public override void Update(IPropertyAggregator newValue)
    {
        if(newValue is StringAggregator rhs)
        {
            Retriever = rhs.Retriever;
            Update(rhs._textString, rhs.AllSelectedHaveEqualValue);
        }
    }

    /// <summary>
    /// Sets ChangeView only on a real difference; when values are already mixed, a different text
    /// alone does not count as a change.
    /// </summary>
    public void Update(string otherText, bool otherAllEqual)
    {
        // Held true for the duration so the field writes below do not signal a view change of
        // their own.
        UpdatingFromSourceSoNoSignalViewChange = true;
        if(
            AllSelectedHaveEqualValue != otherAllEqual
            || (AllSelectedHaveEqualValue && !string.Equals(_textString, otherText))
        )
        {
            AllSelectedHaveEqualValue = otherAllEqual;
            _textString = otherText;
            ChangeView = true;
        }
        UpdatingFromSourceSoNoSignalViewChange = false;
    }

    /// <inheritdoc />
    public override void Aggregate(IPropertyAggregator combineObject)
    {
        // Folds one more selected item into this aggregate; equality holds only if both were equal
        // and their texts match.
        UpdatingFromSourceSoNoSignalViewChange = true;
        if(combineObject is StringAggregator texAggregator)
        {
            if(
                AllSelectedHaveEqualValue != texAggregator.AllSelectedHaveEqualValue
                || (AllSelectedHaveEqualValue && !string.Equals(_textString, texAggregator._textString))
                || Retriever?.CanChangeExpression != texAggregator.Retriever?.CanChangeExpression
            )
            {
                // Once false this stays false for all later calls, so one differing item marks the
                // whole selection as mixed.
                AllSelectedHaveEqualValue = AllSelectedHaveEqualValue && texAggregator.AllSelectedHaveEqualValue && string.Equals(_textString, texAggregator._textString);
                _textString = texAggregator._textString;
                Retriever = texAggregator.Retriever;
                ChangeView = true;
            }
        }
        UpdatingFromSourceSoNoSignalViewChange = false;
    }

    /// <summary>
    /// Parses the incoming text and determines where or not is qualifies to be placed back in the control or to stay where it was.
    /// </summary>
    /// <param name="original">Text in the control before being edited. </param>
    /// <returns>The new text the control will have.</returns>
    public string JoinForControl(string original)
    {
        // With mixed values the control keeps its own text instead of the empty aggregate text.
        var stringToReturn = original;
        if(AllSelectedHaveEqualValue)
        {
            stringToReturn = Text;
        }
        return stringToReturn;
    }
}

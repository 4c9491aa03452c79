/*
 * Shows one integer property as an editable text field in the property panel. Typed text goes
 * through LeftText, which accepts only whole numbers from 0 to 1,000,000,000, stores the accepted
 * text, writes the int into PropertyObject and pushes it to the source. UpdateView goes the other
 * way and fills the label and text from the property spec and PropertyObject without pushing
 * anything back.
 */
using ContentManager.UI.Shared.ComponentModel;
using ContentManager.UI.Shared.PropertyPanel;
using ContentManager.UI.ViewModels;
using ZalvaTro.Base;

namespace ContentManager.UI.ViewModels.PropertyPanel;

public class IntPropertyViewModel : BasePropertyViewModel
{
    private string _leftText;

    public string LeftText
    {
        get => _leftText;
        set
        {
            if (TestIntValue(value, 0, 1_000_000_000, out var newStr, out var newInt))
            {
                // SetProperty returns false when the text is unchanged, so retyping the same
                // number neither rewrites PropertyObject nor pushes.
                if(SetProperty(ref _leftText, newStr))
                {
                    PropertyObject = newInt;
                    PushToSource();
                }
            }
        }
    }
    
    private string _label;

    public string Label
    {
        get => _label;
        set => SetProperty(ref _label, value);
    }

    protected override IPropertyAggregator CreateNewAggregator()
    {
        return null;
    }

    protected override void UpdateView()
    {
        // PropertySpec should be set before we are called.
        PropertySpec? propDesc = PropertySpec?.PropertySpecByName(PropertyName);
        Label = propDesc?.Description;
        if (string.IsNullOrEmpty(Label)) Label = "        ";

        // Set the value
        if (PropertyObject != null)
        {
            // Passing the property name writes the backing field directly and skips the LeftText
            // setter, so loading the view never pushes back to the source; the cast requires
            // PropertyObject to hold a boxed int.
            SetProperty(ref _leftText, ((int)PropertyObject).ToString(), nameof(LeftText));
        }
        else
        {
            SetProperty(ref _leftText, "", nameof(LeftText));
        }
        base.UpdateView();
    }
}

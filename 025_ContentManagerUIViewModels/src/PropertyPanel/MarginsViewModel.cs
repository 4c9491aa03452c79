/*
 * Edits the four margin values (header, footer, left, right) as separate text fields backed by one
 * MarginsInfo in PropertyObject. Each setter accepts whole numbers from 0 to 1,000,000,000, stores
 * the text, and then changes only its own field on the existing MarginsInfo. When PropertyObject
 * is not a MarginsInfo, the setter creates a new one with just that field set and then pushes to
 * the source. UpdateView reloads all four texts from PropertyObject, or clears them all when it
 * holds anything else.
 */
using ContentManager.DataModel;
using ContentManager.UI.Shared.PropertyPanel;
using ContentManager.UI.ViewModels;
using ZalvaTro.Base;

namespace ContentManager.UI.ViewModels.PropertyPanel;

public class MarginsViewModel : BasePropertyViewModel
{
    private string _headerText;

    public string HeaderText
    {
        get => _headerText;
        set
        {
            // Text up to 1,000,000,000 passes here, but MarginsInfo clamps each field to 0..65536.
            // Typing 100000 therefore stores 65536 while this field still shows 100000 until
            // UpdateView reloads it.
            if (TestIntValue(value, 0, 1_000_000_000, out string? newStr, out int newInt))
            {
                // When the text is unchanged, nothing is modified or pushed.
                if (SetProperty(ref _headerText, newStr))
                {
                    // Restricting propertyobject to our class we can modify only what has changed rather than
                    // creating a whole new Rect.
                    if (PropertyObject is MarginsInfo marginsInfo)
                    {
                        marginsInfo.Header = newInt;
                    }
                    else
                    {
                        // The other three fields of the new object start at 0. With PropertyObject
                        // null, typing 12 here gives Header 12 and Footer, Left and Right 0.
                        PropertyObject = new MarginsInfo { Header = newInt };
                    }
                    // Changing the existing object in place still needs an explicit push, because
                    // the PropertyObject reference itself did not change.
                    PushToSource();
                }
            }
        }
    }
    
    private string _footerText;

    public string FooterText
    {
        get => _footerText;
        set
        {
            if (TestIntValue(value, 0, 1_000_000_000, out string? newStr, out int newInt))
            {
                if(SetProperty(ref _footerText, newStr))
                {
                    // Restricting propertyobject to our class we can modify only what has changed rather than
                    // creating a whole new Rect.
                    if (PropertyObject is MarginsInfo marginsInfo)
                    {
                        marginsInfo.Footer = newInt;
                    }
                    else
                    {
                        // Same fallback as for the header: only Footer is set, and the other
                        // fields stay 0.
                        PropertyObject = new MarginsInfo { Footer = newInt };
                    }
                    PushToSource();
                }
            }
        }
    }

    private string _leftText;

    public string LeftText
    {
        get => _leftText;
        set
        {
            if (TestIntValue(value, 0, 1_000_000_000, out string? newStr, out int newInt))
            {
                if(SetProperty(ref _leftText, newStr))
                {
                    // Restricting propertyobject to our class we can modify only what has changed rather than
                    // creating a whole new Rect.
                    if (PropertyObject is MarginsInfo marginsInfo)
                    {
                        marginsInfo.Left = newInt;
                    }
                    else
                    {
                        // Only Left is set on the new object, and the other fields stay 0.
                        PropertyObject = new MarginsInfo { Left = newInt };
                    }
                    PushToSource();
                }
            }
        }
    }

    private string _rightText;

    public string RightText
    {
        get => _rightText;
        set
        {
            if (TestIntValue(value, 0, 1_000_000_000, out string? newStr, out int newInt))
            {
                if(SetProperty(ref _rightText, newStr))
                {
                    // Restricting propertyobject to our class we can modify only what has changed rather than
                    // creating a whole new Rect.
                    if (PropertyObject is MarginsInfo marginsInfo)
                    {
                        marginsInfo.Right = newInt;
                    }
                    else
                    {
                        // Only Right is set on the new object, and the other fields stay 0.
                        PropertyObject = new MarginsInfo { Right = newInt };
                    }
                    PushToSource();
                }
            }
        }
    }

    protected override IPropertyAggregator CreateNewAggregator()
    {
        return null;
    }

    protected override void UpdateView()
    {
        // Set the value
        if (PropertyObject is MarginsInfo mdsInfo)
        {
            // Passing the property names writes the backing fields directly, so reloading the view
            // does not run the setters and push the values back to the source.
            SetProperty(ref _headerText, mdsInfo.Header.ToString(), nameof(HeaderText));
            SetProperty(ref _footerText, mdsInfo.Footer.ToString(), nameof(FooterText));
            SetProperty(ref _leftText, mdsInfo.Left.ToString(), nameof(LeftText));
            SetProperty(ref _rightText, mdsInfo.Right.ToString(), nameof(RightText));
        }
        else
        {
            // Any PropertyObject that is not a MarginsInfo, including null, blanks all four
            // fields.
            SetProperty(ref _headerText, "" ,nameof(HeaderText));
            SetProperty(ref _footerText, "" ,nameof(FooterText));
            SetProperty(ref _leftText, "" ,nameof(LeftText));
            SetProperty(ref _rightText, "" ,nameof(RightText));
        }
        base.UpdateView();
    }
}

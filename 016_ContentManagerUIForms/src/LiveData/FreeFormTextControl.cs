/*
 * Free-form item control that also carries text, adding FreeFormTextData.Text to the base class's
 * data mapping in both directions.
 */
using System.ComponentModel;
using System.Windows.Forms;
using ContentManager.DataModel;

namespace ContentManager.UI.Forms.LiveData;

public partial class FreeFormTextControl : FreeFormItemControl
{
    public FreeFormTextControl()
    {
        InitializeComponent();
    }

    protected override void AssignFromItemData(FreeFormItemData value)
    {
        base.AssignFromItemData(value);
        // Data of any other FreeFormItemData type sets only the base fields and leaves Text
        // unchanged.
        var fft = value as FreeFormTextData;
        if (fft != null)
        {
            Text = fft.Text;
        }
    }

    protected override void AssignToItemData(FreeFormItemData value)
    {
        base.AssignToItemData(value);
        var ffi = value as FreeFormTextData;
        if (ffi != null)
        {
            ffi.Text = Text;
        }
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public override FreeFormItemData ItemData
    {
        get
        {
            // Each read builds and fills a new FreeFormTextData. Loading data still goes through
            // the setter inherited from the base class.
            var ffi = new FreeFormTextData();
            AssignToItemData(ffi);
            return ffi;
        }
    }
}

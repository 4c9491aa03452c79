using System.Collections.Generic;
using System.Windows.Forms;

namespace ContentManager.UI.Forms.DynamicUrls
{
  public partial class DynamicUrlHeaderDialog : Form
  {
    /// <inheritdoc/>
    public DynamicUrlHeaderDialog()
    {
      InitializeComponent();
    }

    /// <summary>
    /// <para>Gets or sets the current <see cref="KeyValuePair{Key, Value}"/>
    /// being edited in the dialog.</para>
    /// </summary>
    public KeyValuePair<string, string> PairValue
    {
      // The editor's value type is DynamicUrlValue, so this relies on a conversion between it and
      // string that is not shown here.
      get => pairEditor.QueryNameAndValue;
      set => pairEditor.QueryNameAndValue = value;
    }
  }
}

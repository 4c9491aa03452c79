/*
 * Builds tree grid nodes empty, from a value and an image index, or from a WinForms IDataObject.
 */
using System.Windows.Forms;

namespace ContentManager.UI.TreeGrid
{
    public interface ITreeGridNodeFactory
    {
        ITreeGridNode Create();
        ITreeGridNode Create(object value, int imageIndex);
        ITreeGridNode CreateFromDataObject(IDataObject data);
    }
}

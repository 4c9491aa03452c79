/*
 * Places a non-modal form at the center of its owner's bounds by switching it to a manual start
 * position and setting an explicit location.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ContentManager.UI
{
    public static class CommonUiUtil
    {
        public static void CenterNonModalForm(Form form, Form ownerForm)
        {
            form.StartPosition = FormStartPosition.Manual;
            // Example: an owner at (100, 50) sized 800x600 and a 400x300 form give (300, 200). A
            // form larger than its owner gets a location left of or above the owner.
            form.Location =
                new Point(
                    ownerForm.Location.X + (ownerForm.Width - form.Width)/2,
                    ownerForm.Location.Y + (ownerForm.Height - form.Height)/2);
        }
    }
}

/*
 * Panel that paints through an off-screen buffer to reduce flicker.
 */
using System.Windows.Forms;

namespace ContentManager.UI.Controls;

public class DoubleBufferedPanel : Panel
{
	public DoubleBufferedPanel()
	{
		this.DoubleBuffered = true;
	}
}

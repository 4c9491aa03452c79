/*
 * Message carrying a settable mouse point that stays at its default until assigned.
 */
using System.Drawing;

namespace ContentManager.UI.ViewModels.Messages;

public class GetMouseLocationMessage
{
    public GetMouseLocationMessage()
    {
    }

    public Point Location { get; set; }
}

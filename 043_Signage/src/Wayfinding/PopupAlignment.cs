/*
 * Popup placement: best fit or one of nine fixed positions.
 */
namespace Signage.Wayfinding {
	public enum PopupAlignment { 
      Best,
      TopLeft,
      Top,
      TopRight,
      Left,
      Center,
      Right,
      BottomLeft,
      Bottom,
      BottomRight
   }
}

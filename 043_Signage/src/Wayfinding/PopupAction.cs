/*
 * Whether a popup command shows or hides the popup.
 */
namespace Signage.Wayfinding {
	public enum PopupAction { 
      Show,
      Hide
   }
}

/*
 * Audio-related field properties: mute, mute toggle, balance and volume.
 */
namespace Signage.LiveData {
	public enum FieldProperty {
      Mute,
      ToggleMute,
      Balance,
      Volume
   }
}

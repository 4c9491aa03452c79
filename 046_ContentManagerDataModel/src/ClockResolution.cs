/*
 * Clock tick resolutions in milliseconds: OneSecond is 1000, OneMinute is 60000.
 */
namespace ContentManager.DataModel {
	public enum ClockResolution {
		OneSecond = 1000,
		OneMinute = 60 * 1000,
	}
}

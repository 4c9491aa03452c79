/*
 * Player panel visibility: none, on interaction, or always.
 */
namespace ContentManager.DataModel {
	public enum PlayerPanelType {
		NOPANEL,
		PANELONINTERACTION,
		PANELALWAYSVISIBLE
	}
}

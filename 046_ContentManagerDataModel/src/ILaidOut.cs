/*
 * Settable event list layout.
 */
namespace ContentManager.DataModel {
	public interface ILaidOut {
		EventListLayout Layout {
			get; set;
		}
	}
}

/*
 * Exposes a settable player class name string.
 */
namespace ContentManager.DataModel {
	public interface IClassBased {
		string PlayerClassName { get; set; }
	}
}

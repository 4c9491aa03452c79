/*
 * Settable text format.
 */
namespace ContentManager.DataModel {
	public interface ITextFormatted {
		TextFormat TextFormat { get; set; }
	}
}

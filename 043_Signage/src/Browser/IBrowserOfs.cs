/*
 * Browser operations: resolving URLs and markup, running scripts, and reading data by JSON
 * location.
 */
namespace Signage.Browser {
	public interface IBrowserOfs {
		string GetUrl(string url);
		string MarkupValue(string markup);
		void RunScript(string script);
		string GetData(string jsonLocation);
	}
}

/*
 * Read-only arrays of supporting files and supporting file property names.
 */
namespace ContentManager.DataModel {

	public interface IFileSupported {
		string[] SupportingFiles {
			get;
		}
		string[] SupportingFilePropertyNames {
			get;
		}
	}
}

/*
 * Single method that takes a source object to assign from.
 */
namespace ContentManager.DataModel {
	public interface IAssignable {
		void Assign(object source);
	}
}

namespace ContentManager.DataModel
{
	using System;

	/// <summary>
	/// Defines the layout of the scheduled order page display.
	/// </summary>
	public class EventListPaginationLayout : ICloneable
	{
		#region ICloneable Members

		/// <summary>
		/// Creates a clone of itself.
		/// </summary>
		///<returns>Clone.</returns>
		///<remarks>No members can be cloned.</remarks>
		public object Clone()
		{
			// Nothing is copied because the class has no state; every clone is a fresh empty
			// instance.
			return new EventListPaginationLayout();
		}

		#endregion
	}
}

using System;

namespace ContentManager.DataModel {
	/// <summary>
	/// Interface to be implemented by a template region or playlist.
	/// Child levels aren't suitable to return alternate flushing information.
	/// This methodology handles any case where a parent has an interface
	/// and still returns parentage.
	/// </summary>
	public interface IScreenFlushProperties {
		/// <summary>
		/// Name and Parent let a region or playlist report flush settings with its place in the
		/// tree.
		/// </summary>
		string Name { get; }
		ILevel Parent { get; }
		TimeSpan ScreenFlushDuration { get; set; }
		TimeSpan ScreenFlushInterval { get; set; }
		Recurrence ScreenFlushRecurrence { get; set; }
		DynamicUrl ScreenFlushImageUrl { get; set; }
	}
}

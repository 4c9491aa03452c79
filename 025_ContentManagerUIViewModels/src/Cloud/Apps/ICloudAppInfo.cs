using System;

namespace ContentManager.UI.ViewModels.Cloud.Apps
{
	/// <summary>
	/// This interface defines the most O/P publicly available cloud app details relative to the main editor.
	/// </summary>
	public interface ICloudAppInfo
    {
	   /// <summary>
	   /// AppId identifies the app, and UserId is the user stored under the "userId" schema key.
	   /// </summary>
	   Guid AppId { get; }
	   string Name { get; }
		string Description { get; }
		string AuthorNotes { get; }
		Guid UserId { get; }
		string? Version { get; }
		string ThumbnailUrl { get; } 
	}
}

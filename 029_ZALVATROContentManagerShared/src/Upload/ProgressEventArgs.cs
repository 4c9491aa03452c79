using System;

namespace ZALVATRO.ContentManagerShared.Upload
{
	/// <summary>
	/// Event args that carry a progress value
	/// </summary>
	public class ProgressEventArgs : EventArgs
	{
		private int _progress;

		/// <summary>
		/// Constructor takes a progress value between 0 and 100
		/// </summary>
		/// <param name="progress">progress value is between 0 and 100</param>
		public ProgressEventArgs(int progress)
		{
			// The value is stored as given; nothing here clamps it to the 0 to 100 range.
			_progress = progress;
		}

		/// <summary>
		/// Progress value is between 0 and 100
		/// </summary>
		public int Progress
		{
			get { return _progress; }
		}
	}
}

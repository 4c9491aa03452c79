using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ContentManager.DataModel;

namespace ZALVATRO.ContentManagerShared.NetworkMonitor
{
	/// <summary>
	/// Contains various data elements collected from the machine
	/// </summary> 
	public class MachineStatusData : IDisposable
	{
		#region Constructors

		/// <summary>
		/// Constructor, initializes the timestamp and screenshottimestamp
		/// </summary>
		/// <param name="request">The status data request corresponding to this status data.  This association is made in order to avoid making a server call to determine the player for the received status.</param>
		public MachineStatusData(MachineStatusDataRequest request)
		{
			// WhenUpdated starts at construction time; a ScreenshotTimeStamp of MinValue means no
			// screenshot has been set.
			StatusRequest = request;
			WhenUpdated = DateTime.Now;
			ScreenshotTimeStamp = DateTime.MinValue;
		}

		#endregion

		/// <summary>
		/// Gets or sets the timestamp for screenshot
		/// </summary>
		public DateTime ScreenshotTimeStamp { get; set; }

		private Stream _screenshot;
		/// <summary>
		/// Gets or sets the screenshot image
		/// </summary>
		public Stream Screenshot
		{
			get { return _screenshot; }
			set
			{
				// The object owns only its private MemoryStream copy. The old copy is disposed,
				// the passed stream stays the caller's and is copied from its current position,
				// and reassigning the same instance does nothing.
				if (value != _screenshot)
				{
					if (_screenshot != null)
					{
						_screenshot.Dispose();
						_screenshot = null;
					}
					if (value != null)
					{
						//have to copy here because of locking
						_screenshot = new MemoryStream();
						value.CopyTo(_screenshot);
						_screenshot.Position = 0;
					}
				}
			}
		}

		public void SetScreenshotFromTempFile(string tempFilepath)
		{
			if (!String.IsNullOrWhiteSpace(tempFilepath))
			{
				// The content is copied before the using block closes the file, so the temp file
				// can be deleted right after.
				using (FileStream fileStream = new FileStream(tempFilepath, FileMode.Open, FileAccess.Read))
				{
					Screenshot = fileStream;
				}
			}
		}
        /// <summary>
        /// All the information about the request for this status data.
        /// </summary>
        public MachineStatusDataRequest StatusRequest { get; private set; }

		#region Accessors and mutators

		/// <summary>
		/// Gets the timespan since last Heartbeat (for WOL)
		/// </summary>
		public TimeSpan Age
		{
			// Both sides are converted to UTC, so a WhenUpdated of a different kind still compares
			// correctly.
			get { return DateTime.Now.ToUniversalTime() - WhenUpdated.ToUniversalTime(); }
		}

		/// <summary>
		/// Gets or sets the raw xml element of the player status
		/// </summary>
		public XElement StatusElement { get; set; }

		/// <summary>
		/// Gets or sets the last time this status data object was updated
		/// </summary>
		public DateTime WhenUpdated { get; set; }

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Dispose implementation
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Destructor 
		/// </summary>
		~MachineStatusData()
		{
			Dispose(false);
		}

		protected virtual void Dispose(bool disposing)
		{
			Stream tempScreenshot = _screenshot;
			_screenshot = null;
			if (tempScreenshot != null)
			{
				tempScreenshot.Dispose();
			}
		}

		protected virtual void Assign(MachineStatusData mws)
		{
			if (mws != null)
			{
				// Goes through the setter, so the clone gets its own stream. StatusElement is
				// deep-copied, while StatusRequest stays shared.
				Stream source = mws.Screenshot;
				long position = (source == null ? 0 : source.Position);
				if (source != null)
					source.Position = 0;
				this.Screenshot = source;
				if (source != null)
					source.Position = position;
				this.ScreenshotTimeStamp = mws.ScreenshotTimeStamp;
				this.WhenUpdated = mws.WhenUpdated;
				this.StatusElement = (mws.StatusElement == null ? null : new XElement(mws.StatusElement));
			}
		}

		public virtual object Clone()
		{
			MachineStatusData newMWS = new MachineStatusData(this.StatusRequest);
			newMWS.Assign(this);
			return newMWS;
		}

		#endregion
	}
}

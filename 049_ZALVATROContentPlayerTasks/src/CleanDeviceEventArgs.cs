/*
 * Event arguments that carry one read-only Notify flag, set at construction.
 */
#nullable enable
using System;

namespace ZALVATRO.ContentPlayerTasks
{
	class CleanDeviceEventArgs : EventArgs
	{
		public CleanDeviceEventArgs(bool notify) {
			Notify = notify;
		}

		public bool Notify {
			get;
		}
	}
}

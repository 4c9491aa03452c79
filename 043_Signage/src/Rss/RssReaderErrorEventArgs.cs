/*
 * Event data that carries one settable error message string.
 */
using System;

namespace Signage.Rss
{
	public class RssReaderErrorEventArgs : EventArgs
	{
		private string message;

		public string Message
		{
			get
			{
				return message;
			}
			set
			{
				message = value;
			}
		}
	}
}

using System;

namespace ZalvaTro.Download.Sync
{
	/// <summary>
	/// Describes an "sync" packet. Presenter sends an "Element Changed" Synchronizer
	/// Packet and the receipient applies the new `Index` to the content named `GroupName`.
	/// 
	/// Currently used exclusively for Tour Sync package.
	/// </summary>
	[Serializable]
	public class ContentSyncMessage
	{
		public string GroupName { get; set; }
		
		public int Index { get; set; }
	}
}

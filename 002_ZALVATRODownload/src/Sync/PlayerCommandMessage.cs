using System;
using System.Linq;
using ContentManager.DataModel;

namespace ZalvaTro.Download.Sync
{
	/// <summary>
	/// Describes an "execute" packet. Presenter sends an "Execute Player Command" Synchronizer
	/// Packet and the receipient executes the handler on file called `CommandClassName`.
	///
	/// Currently used exclusively for In-Player Editing package.
	/// </summary>
	[Serializable]
	public class PlayerCommandMessage
	{
		public string CommandClassName { get; set; }
		public InteractiveBehaviorRemoteProperties RemoteProperties { get; set; }
		public SerializableKeyValuePair<string,string>[] Arguments { get; set; }

		/// <summary>
		/// Empty argument lists are sent as null. ToBehavior then leaves the default arguments in
		/// place instead of assigning an empty array.
		/// </summary>
		public static PlayerCommandMessage FromBehavior(PlayerCommandBehavior behavior)
		{
			var message = new PlayerCommandMessage
			{
				CommandClassName = behavior.CommandClassName,
				RemoteProperties = behavior.RemoteProperties
			};
			
			var serializedArgs = behavior.Arguments.SerializedPairs;
			if (serializedArgs != null && serializedArgs.Any())
			{
				message.Arguments = behavior.Arguments.SerializedPairs;
			}
			
			return message;
		}

		public PlayerCommandBehavior ToBehavior()
		{
			var result = new PlayerCommandBehavior
			{
				CommandClassName = CommandClassName,
				IsRemote = false,
				RemoteProperties = RemoteProperties
			};

			if (Arguments != null)
			{
				result.Arguments.SerializedPairs = Arguments;
			}
			
			return result;
		}
	}
}

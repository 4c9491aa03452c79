using System;
using System.Linq;
using ContentManager.DataModel;

namespace ZalvaTro.Download.Sync
{
	/// <summary>
	/// Describes an "execute" packet. Presenter sends an "Execute Script" Synchronizer
	/// Packet and the receipient executes the parsed <script></script> content.
	///
	/// Currently used exclusively for In-Player Editing package.
	/// </summary>
	[Serializable]
	public class ExecuteScriptMessage
	{
		public string Script { get; set; }
		public InteractiveBehaviorRemoteProperties RemoteProperties { get; set; }
		public SerializableKeyValuePair<string, string>[] Arguments { get; set; }

		/// <summary>
		/// Arguments stay null when the behavior has none, so ToBehavior keeps the target's default
		/// arguments.
		/// </summary>
		public static ExecuteScriptMessage FromBehavior(ExecuteScriptBehavior behavior)
		{
			var message = new ExecuteScriptMessage
			{
				Script = behavior.Script,
				RemoteProperties = behavior.RemoteProperties
			};

			var serializedArgs = behavior.Arguments.SerializedPairs;
			if (serializedArgs != null && serializedArgs.Any())
			{
				message.Arguments = behavior.Arguments.SerializedPairs;
			}
			
			return message;
		}

		public ExecuteScriptBehavior ToBehavior()
		{
			var result = new ExecuteScriptBehavior
			{
				Script = Script,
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

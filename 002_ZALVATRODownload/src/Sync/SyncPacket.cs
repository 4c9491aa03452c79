using System;
using System.Text.Json;

namespace ZalvaTro.Download.Sync
{
	/// <summary>
	/// SyncPacket is the concrete representation of the "Content Synchronizer Packet"
	/// message. Uses Json serialization to serialize the actual message, and applies a
	/// prescript with the type so the box knows how to interpret it.
	/// </summary>
	public class SyncPacket
	{
		public const string PacketTypeContentSync = "ContentSync";

		public const string PacketTypeExecuteScript = "ExecuteScript";

		public const string PacketTypePlayerCommand = "PlayerCommand";

		/// <summary>
		/// Wire form is "Type:json". Only the first ':' splits the two parts, so colons inside the
		/// JSON are kept. For example, "ContentSync:{\"GroupName\":\"a\",\"Index\":2}".
		/// </summary>
		private const char TypeDelimiter = ':';
	
		public string MessageType { get; }
		
		public object MessageData { get; }

		private SyncPacket(string messageType, object messageData)
		{
			if (string.IsNullOrEmpty(messageType))
			{
				throw new ArgumentNullException(nameof(messageType));
			}

			if (messageData == null)
			{
				throw new ArgumentNullException(nameof(messageData));
			}
		
			MessageType = messageType;
			MessageData = messageData;
		}

		public SyncPacket(ContentSyncMessage message) : this(PacketTypeContentSync, message)
		{}

		public SyncPacket(ExecuteScriptMessage message) : this(PacketTypeExecuteScript, message) { }

		public SyncPacket(PlayerCommandMessage message) : this(PacketTypePlayerCommand, message) { }
		
		/// <summary>
		/// Converts a serialized packet into a typed packet with a probed type.
		/// </summary>
		/// <exception cref="ArgumentException">The packet has no type delimiter or an unknown type.</exception>
		public static SyncPacket FromSerialized(string packetData)
		{
			ParsePacketData(packetData, out var messageType, out var messageData);

			// Type names are matched case-insensitively. Property names are matched by
			// System.Text.Json's default, which is case-sensitive.
			if (PacketTypeContentSync.Equals(messageType, StringComparison.InvariantCultureIgnoreCase))
			{
				// Deserializing the JSON literal "null" returns null, and the private constructor
				// then throws ArgumentNullException. Malformed JSON throws JsonException.
				var contentSyncMessage = JsonSerializer.Deserialize<ContentSyncMessage>(messageData);
				return new SyncPacket(contentSyncMessage);
			}
		
			if (PacketTypeExecuteScript.Equals(messageType, StringComparison.InvariantCultureIgnoreCase))
			{
				var executeScriptMessage = JsonSerializer.Deserialize<ExecuteScriptMessage>(messageData);
				return new SyncPacket(executeScriptMessage);
			}
			
			if (PacketTypePlayerCommand.Equals(messageType, StringComparison.InvariantCultureIgnoreCase))
			{
				var playerCommandMessage = JsonSerializer.Deserialize<PlayerCommandMessage>(messageData);
				return new SyncPacket(playerCommandMessage);
			}

			throw new ArgumentException($"SyncPacket: unknown message type \"{messageType}\".");
		}

		private static void ParsePacketData(string packetData, out string messageType, out string messageData)
		{
			var delimiter = packetData.IndexOf(TypeDelimiter);
		
			if (delimiter < 0)
			{
				throw new ArgumentException($"SyncPacket: Payload did not contain a type delimiter. Contents:\n{packetData}");
			}
		
			messageType = packetData.Substring(0, delimiter);
		
			var dataStart = delimiter + 1;
			// A trailing delimiter yields an empty payload, which makes the JSON deserializer
			// throw.
			messageData = (dataStart > packetData.Length) ? string.Empty : packetData.Substring(dataStart);
		}

		/// <summary>
		/// MessageData is typed as object, so serialization uses the runtime type of the message
		/// and writes all of its properties.
		/// </summary>
		public string ToSerialized() => $"{MessageType}{TypeDelimiter}{JsonSerializer.Serialize(MessageData)}";
	}
}

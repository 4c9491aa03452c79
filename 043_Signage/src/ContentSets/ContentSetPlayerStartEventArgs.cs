using System;

namespace Signage.ContentSets
{
	/// <summary>
	/// Encapsulates arguments sent along with a <see cref="E:ContentSetPlayerStart"/> event.
	/// </summary>
	public class ContentSetPlayerStartEventArgs : EventArgs
	{

		/// <exclude/>
		public readonly Contents.StartEventArgs PlayerArgs;

		/// <exclude/>
		public ContentSetPlayerStartEventArgs(Contents.StartEventArgs playerArgs)
		{
			// A null player argument is rejected here, so PlayerArgs is never null for any
			// instance of this class.
			if (playerArgs == null) throw new ArgumentNullException("playerArgs");
			PlayerArgs = playerArgs;
		}
	}
}

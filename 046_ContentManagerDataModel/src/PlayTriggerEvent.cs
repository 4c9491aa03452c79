/*
 * A trigger event with no settings of its own: any two instances are equal, all share one constant
 * hash code, and each displays as "Play".
 */
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
	public class PlayTriggerEvent : TriggerEvent 
	{
		#region Constructors

		public PlayTriggerEvent()
		{
		}

		#endregion

		#region Override Methods

		public override bool Equals(object obj)
		{
			if( ReferenceEquals( this, obj ) )
				return true;

			var obs = obj as PlayTriggerEvent;
			if ( obs == null )
				return false;

			return true;
		}

		public override int GetHashCode()
		{
			return "PlayTriggerEvent".GetHashCode();
		}

		public override string ToString()
		{
			return "Play";
		}
		#endregion
	}
}

/*
 * A trigger event keyed on a gesture type and, for swipes, a direction. It can be built straight
 * from an InteractiveClickBehavior, so a behavior's gesture settings become the event it fires on.
 * Gesture and direction are held as enums but written to XML as strings through the Serializable
 * properties. Equality, hashing and the display text all treat the direction as meaningful only
 * when the gesture is Swipe.
 */
using System;
using System.Xml.Serialization;
using ZalvaTro.Base;

namespace ContentManager.DataModel
{
	public class InteractiveTriggerEvent : TriggerEvent 
	{
		#region Member Variables

		private GestureType _gesture;
		private GestureDirection _gestureDirection;

		#endregion

		#region Constructors

		public InteractiveTriggerEvent()
		{
		}

		/// <summary>
		/// Copies the behavior's gesture and direction once, when the event is built. Both are enum
		/// values, so later changes to the behavior do not reach this event.
		/// </summary>
		public InteractiveTriggerEvent( InteractiveClickBehavior behavior )
			: this( behavior.Gesture, behavior.GestureDirection )
		{
		}

		public InteractiveTriggerEvent( GestureType gesture, GestureDirection gestureDirection )
		{
			Gesture = gesture;
			GestureDirection = gestureDirection;
		}

		#endregion

		#region Public Properties

		[XmlIgnore]
		public virtual GestureType Gesture {
			get {
				return _gesture;
			}
			set {
				ProcessChange( ref _gesture, value, "Gesture" );
			}
		}

		[XmlElement("Gesture")]
		public virtual string SerializableGesture {
			get {
				return _gesture.ToString();
			}
			// Reading from XML sets the field directly rather than through ProcessChange.
			// GestureType.Touch is passed to EnumUtils.Convert as the fallback value.
			set {
				_gesture = Util.EnumUtils.Convert( this, value, GestureType.Touch );
			}
		}

		[XmlIgnore]
		public virtual GestureDirection GestureDirection {
			get {
				return _gestureDirection;
			}
			set {
				ProcessChange( ref _gestureDirection, value, "Gesture direction" );
			}
		}

		[XmlElement("GestureDirection")]
		public virtual string SerializableGestureDirection {
			get {
				return _gestureDirection.ToString();
			}
			set {
				_gestureDirection = Util.EnumUtils.Convert( this, value, GestureDirection.Any );
			}
		}

		#endregion

		#region Override Methods

		public override bool Equals(object obj)
		{
			if( ReferenceEquals( this, obj ) )
				return true;

			var obs = obj as InteractiveTriggerEvent;
			if ( obs == null )
				return false;

			if( Gesture != obs.Gesture )
				return false;

		    // Direction only matters for swipes, so two Touch events with different directions are
		    // equal. GetHashCode mirrors this by hashing the direction only when the gesture is
		    // Swipe.
		    if (Gesture == GestureType.Swipe && GestureDirection != obs.GestureDirection)
		        return false;

			return true;
		}

		public override int GetHashCode()
		{
			if( Gesture != GestureType.Swipe )
				return Gesture.GetHashCode();

			return HashHelper.GetHashCode( Gesture, GestureDirection );
		}

		public override string ToString()
		{
			var buffer = new System.Text.StringBuilder();
			buffer.Append( Gesture );
			
			// Example: a Swipe with direction Any prints "Swipe any direction", while a non-swipe
			// gesture prints only the gesture name.
			if( Gesture == GestureType.Swipe ) {
				buffer.Append( " " );
				buffer.Append( GestureDirection == GestureDirection.Any ? "any direction" : GestureDirection.ToString().ToLowerInvariant() );
			}
			
			return buffer.ToString();
		}

        public override void Assign(object source)
        {
            if (this != source)
            {
                base.Assign(source);

                InteractiveTriggerEvent triggerEvent = (InteractiveTriggerEvent)source;
                Gesture = triggerEvent.Gesture;
                GestureDirection = triggerEvent.GestureDirection;
            }
        }

        #endregion
    }
}

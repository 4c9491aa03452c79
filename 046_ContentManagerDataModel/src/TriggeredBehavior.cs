using ZalvaTro.Base;
using System;
using System.Collections.Generic;

namespace ContentManager.DataModel
{
    /// <summary>
    /// The relationship/tying together of a TriggerEvent and an interactive behavior that will execute as a result
    /// </summary>
    [Serializable]
    public class TriggeredBehavior : BaseLevel
    {
        private TriggerEvent            _event;
        private InteractiveClickBehavior _behavior;

        public TriggeredBehavior()
        { }

        /// <summary>
        /// behavior must not be null, because Clone is called on it straight away.
        /// </summary>
        public TriggeredBehavior(TriggerEvent triggerEvent, InteractiveClickBehavior behavior)
        {
            // If the supplied behavior has gestures about to be over-written by the supplied event we must respect the primacy of the
            // trigger event. Cloning allows us to over-write gestures in a copy without distrubing the source.
            InteractiveClickBehavior copyBehavior = (InteractiveClickBehavior)behavior.Clone();

            // Event is set before Behavior, so the gesture copy is done once Behavior is assigned.
            Event = triggerEvent;
            Behavior = copyBehavior;
        }

        /// <summary>
        /// Create a TriggeredBehavior that has an equivalent Interactive TriggerEvent to the provided behavior's gestures
        /// </summary>
        /// <param name="behavior"></param>
        /// <returns></returns>
        public static TriggeredBehavior CreateInteractive(InteractiveClickBehavior behavior)
        {
            // The event takes its gestures from the behaviour, so the constructor's overwrite
            // leaves the gestures the same.
            return new TriggeredBehavior(new InteractiveTriggerEvent(behavior), behavior);
        }

        public virtual TriggerEvent Event
        {
            get { return _event; }
            set
            {
                this.ProcessChange(ref _event, value, "Event");
                // Runs after every assignment, so whichever of Event and Behavior is set last
                // applies the event's gesture.
                EnsureBehaviorGesturesMatchInteractiveTrigger();
            }
        }

        /// <summary>
        /// If both our _event and _behavior are set make sure the Gesture in the _event is used within _behavior.
        /// This is the scenario when the Interactive Trigger is used.
        /// </summary>
        private void EnsureBehaviorGesturesMatchInteractiveTrigger()
        {
            if(Behavior != null)
            {
                if(_event is InteractiveTriggerEvent triggerEvent)
                {
                    // Only interactive triggers dictate gestures; other event types leave the
                    // behaviour's gestures alone.
                    Behavior.Gesture = triggerEvent.Gesture;
                    Behavior.GestureDirection = triggerEvent.GestureDirection;
                }
            }
        }

        public virtual InteractiveClickBehavior Behavior
        {
            get { return _behavior; }
            set
            {
                this.ProcessChange(ref _behavior, value, "Behavior");
                EnsureBehaviorGesturesMatchInteractiveTrigger();
            }
        }

        public override int GetHashCode()
        {
            return HashHelper.GetHashCode(Event, Behavior);
        }

        public override bool Equals(object obj)
        {
            if(ReferenceEquals(this, obj))
                return true;

            if(!(obj is TriggeredBehavior other))
                return false;

            return EqualsHelpers.ObjectEquals(Event, other.Event) && EqualsHelpers.ObjectEquals(Behavior, other.Behavior);
        }

        public override void Assign(object source)
        {
            if(!ReferenceEquals(this, source))
            {
                base.Assign(source);

                var other = (TriggeredBehavior)source;

                // When cloning, both parts are copied so the new object shares no children with
                // the source.
                Event = Cloning ? Clone(other.Event) : other.Event;
                Behavior = Cloning ? Clone(other.Behavior) : other.Behavior;
            }
        }

        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                // Adds to the list returned by the base class rather than to a copy of it.
                var items = base.DependentPersistentItems;

                if(Event != null)
                    items.Add(Event);

                if(Behavior != null)
                    items.Add(Behavior);

                return items;
            }
        }
    }
}

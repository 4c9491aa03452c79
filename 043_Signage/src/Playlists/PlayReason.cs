/*
 * An immutable value object that wraps one PlayReasonSource and can only be created through its
 * static factory methods. Equality and hashing look only at Source, so two separate instances from
 * the same factory compare equal. PlayStack reads Source to decide whether a play takes part in
 * its recursion check.
 */
namespace Signage.Playlists
{
    internal class PlayReason
    {
        public PlayReasonSource Source { get; }

        /// <summary>
        /// The constructor is private, so the factory methods below are the only way to get an
        /// instance.
        /// </summary>
        private PlayReason(PlayReasonSource source)
        {
            Source = source;
        }

        /// <summary>
        /// Returns the enum member name, for example "Schedule".
        /// </summary>
        public override string ToString() => Source.ToString();

        /// <summary>
        /// Returns false for null or for any object that is not a PlayReason; otherwise only the
        /// two Source values are compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as PlayReason;
            return other != null && Source == other.Source;
        }

        /// <summary>
        /// Hashes the same single field that Equals compares, so equal reasons land in the same
        /// dictionary bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return Source.GetHashCode();
        }

        public static PlayReason FromSchedule()
        {
            return new PlayReason(PlayReasonSource.Schedule);
        }

        public static PlayReason FromResourcesLoaded()
        {
            return new PlayReason(PlayReasonSource.ResourcesLoaded);
        }

        public static PlayReason FromUserInactivity()
        {
            return new PlayReason(PlayReasonSource.UserInactivity);
        }

        public static PlayReason FromBrowser()
        {
            return new PlayReason(PlayReasonSource.Browser);
        }

        public static PlayReason FromMulticastMessage()
        {
            return new PlayReason(PlayReasonSource.MulticastMessage);
        }

        /// <summary>
        /// PlayStack does not treat this source as recursion-eligible.
        /// </summary>
        public static PlayReason FromPlayTrigger()
        {
            return new PlayReason(PlayReasonSource.PlayTrigger);
        }

        public static PlayReason FromStopTrigger()
        {
            return new PlayReason(PlayReasonSource.StopTrigger);
        }

        /// <summary>
        /// This is one of the three sources that PlayStack's recursion check accepts.
        /// </summary>
        public static PlayReason FromVariableTrigger()
        {
            return new PlayReason(PlayReasonSource.VariableTrigger);
        }

        /// <summary>
        /// The method name says Route, but it produces the MapRouteTrigger source, which PlayStack
        /// treats as recursion-eligible.
        /// </summary>
        public static PlayReason FromRouteTrigger()
        {
            return new PlayReason(PlayReasonSource.MapRouteTrigger);
        }

        /// <summary>
        /// This is the third recursion-eligible source in PlayStack.
        /// </summary>
        public static PlayReason FromProgressiveTrigger()
        {
            return new PlayReason(PlayReasonSource.ProgressiveTrigger);
        }

        public static PlayReason FromInteractivity()
        {
            return new PlayReason(PlayReasonSource.Interactivity);
        }

        public static PlayReason FromReaderId()
        {
            return new PlayReason(PlayReasonSource.ReaderId);
        }

        public static PlayReason FromInterruption()
        {
            return new PlayReason(PlayReasonSource.Interruption);
        }

        public static PlayReason FromCommand()
        {
            return new PlayReason(PlayReasonSource.Command);
        }

        public static PlayReason FromHotSpot()
        {
            return new PlayReason(PlayReasonSource.HotSpot);
        }
    }
}

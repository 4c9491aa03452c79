using System;
using System.Timers;

namespace ContentManager.Util
{
    /// <summary>
    /// Event args for <see cref="CoarseTimer.Elapsed"/>.
    /// </summary>
    public class CoarseTimerElapsedEventArgs : EventArgs
    {
        /// <summary>
        /// Date and time that the <see cref="System.Timers.Timer"/> signaled
        /// to it's subscribers (via <see cref="System.Timers.ElapsedEventArgs.SignalTime"/>).
        /// </summary>
        public readonly DateTime SignalTime;
        /// <summary>
        /// Date and time that the <see cref="System.Timers.Timer"/> previously
        /// signaled to it's subscribers (when no timer is signaled before, this is set
        /// to <see cref="DateTime.MinValue"/>).
        /// </summary>
        public readonly DateTime PreviousSignalTime;
        /// <summary>
        /// Diagnostic for Event handlers: if false, <see cref="PreviousSignalTime"/>
        /// is invalid.
        /// </summary>
        public readonly bool HasPreviousSignalTime;


        /// <summary>
        /// Creates for the first <see cref="CoarseTimer.Elapsed"/> event args.
        /// </summary>
        /// <param name="signalTime">Signal time.</param>
        public CoarseTimerElapsedEventArgs(DateTime signalTime)
        {
            SignalTime = signalTime;
            // MinValue is only a placeholder. Read PreviousSignalTime only when
            // HasPreviousSignalTime is true.
            PreviousSignalTime = DateTime.MinValue;
            HasPreviousSignalTime = false;
        }


        /// <summary>
        /// Creates event args for subsequent occurances of
        /// <see cref="CoarseTimer.Elapsed"/> event.
        /// </summary>
        /// <param name="signalTime">Signal time.</param>
        /// <param name="previousSignalTime">Previous signal time.</param>
        public CoarseTimerElapsedEventArgs(DateTime signalTime, DateTime previousSignalTime)
        {
            SignalTime = signalTime;
            PreviousSignalTime = previousSignalTime;
            // Any two times are accepted; nothing checks that previousSignalTime is earlier than
            // signalTime.
            HasPreviousSignalTime = true;
        }


        /// <summary>
        /// Determines if a particular time occurred after the previous signal time
        /// and no later than the last signal time.
        /// </summary>
        /// <param name="dt">Date and time of interest.</param>
        /// <returns>true if the time is in the latest timer tick's frame of refetence.</returns>
        /// <example>
        /// using(CoarseTimer gc =new CoarseTimer(TimeSpan.FromSeconds(5)))
        /// {
        ///   gc.Elapsed += CoarseTimer_Elapsed;
        ///   gc.Start();
        ///   Console.ReadLine()
        /// }
        /// private static void CoarseTimer_Elapsed(object sender, CoarseTimerElapsedEventArgs e)
        /// {
        ///   if (e.HasPreviousSignalTime == false)
        ///   {
        ///     Console.WriteLine("I claim there's no previous site: {0}.", e.SignalTime);
        ///   }
        ///   else
        ///   {
        ///     if (!e.Happened(DateTime.Now))
        ///         Console.WriteLine("I claim .Now did not happen between {0} and {1}.",
        ///             e.PreviousSignalTime, e.SignalTime);
        ///     if (!e.Happened(DateTime.Now.AddTicks(1)))
        ///         Console.WriteLine
        ///         ("I claim .Now + 1 tick did not happen between {0} and {1}.",
        ///             e.PreviousSignalTime, e.SignalTime);
        ///     if (!e.Happened(DateTime.Now.AddTicks((-1) * 1))
        ///         Console.WriteLine
        ///         ("I claim .Now + (-1) tick did not happen between {0} and {1}.",
        ///             e.PreviousSignalTime, e.SignalTime);
        ///   }
        /// }
        /// </example>
        public bool Happened(DateTime dt)
        {
            // The window is open at the previous tick and closed at this one, so two consecutive
            // ticks never both claim the same time. With ticks at 10:00:00 and 10:00:05, 10:00:00
            // gives false and 10:00:05 gives true. Always false on the first tick.
            return HasPreviousSignalTime && (PreviousSignalTime < dt) && (dt <= SignalTime);
        }


        /// <summary>
        /// Determines if a particular time occurred since the last signal time
        /// and the last signal time.
        /// </summary>
        /// <param name="timeOfDay">Time of day that's of interest.</param>
        /// <returns>true if todayUpDate = SignalTime.Date + timeOfDay is in
        /// the latest timer tick's frame of reference.</returns>
        public bool Happened(TimeSpan timeOfDay)
        {
            // The time of day is attached to SignalTime's date. With ticks at 08:29:57 and
            // 08:30:02, a timeOfDay of 08:30 gives true. The first tick always gives false.
            return HasPreviousSignalTime && this.Happened(this.SignalTime.Date + timeOfDay);
        }

        /// <summary>
        /// Determine if a new date occured in this time window.
        /// </summary>
        /// <returns>true if a new date occured.</returns>
        public bool NewDayHappened()
        {
            // Compares calendar dates only, so crossing midnight is reported once, on the first
            // tick after it, as long as the interval is under a day. Never true on the first tick.
            return HasPreviousSignalTime && (PreviousSignalTime.Date != SignalTime.Date);
        }

    }
}

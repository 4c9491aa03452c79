/*
 * Play request arguments for a mixer. A null request gives null arguments and behaviors and a zero
 * duration, and Rewind is always false.
 */
using ContentManager.DataModel;
using Signage.Contents;
using System;

namespace Signage.ContentSets
{
    internal class MixerPlayEventArgs : ContentSetPlayEventArgs
    {
        public MixerPlayEventArgs(
            ScheduledContent scheduledContent,
            MixerContent mixer,
            PlayRequest request)
            : base(
                  scheduledContent,
                  mixer,
                  request?.Arguments,
                  request?.AdditionalPlayBehaviors,
                  false)
        {
            Duration = request?.Duration ?? TimeSpan.Zero;
        }
        /// <summary>
        /// The content was passed in as a MixerContent, so the cast returns that same object.
        /// </summary>
        public MixerContent Mixer => (MixerContent)Content;
        public TimeSpan Duration { get; }
    }
}

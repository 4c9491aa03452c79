/*
 * Event data for playing a content feed, which takes its arguments, extra play behaviors and
 * duration from an optional play request; rewind is always false.
 */
using System;

using ContentManager.DataModel;

namespace Signage.ContentSets
{
	internal class ContentFeedPlayEventArgs : ContentSetPlayEventArgs
	{
		public ContentFeedPlayEventArgs(ScheduledContent scheduledContent, ContentFeedContent contentFeed, Contents.PlayRequest request)
				: base(scheduledContent, contentFeed, request != null ? request.Arguments : null, request != null ? request.AdditionalPlayBehaviors : null, false)
		{
			// With no request, duration is zero and the arguments and behaviors passed to the base
			// are null.
			Duration = request != null ? request.Duration : TimeSpan.Zero;
		}

		public ContentFeedContent ContentFeed
		{
			get
			{
				return (ContentFeedContent)Content;
			}
		}

		public TimeSpan Duration { get;}
	}
}

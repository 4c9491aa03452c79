/*
 * Starts creating a feed from a context and query arguments, then reports the created
 * ContentFeedContent or an error message through events.
 */
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Download.Context;
using System;

namespace Signage.Contents {
	internal interface IContentFeedCreator {
		bool ForwardPlayBehaviors { get; }
		void Start(IPlayerContext context, QueryContainer arguments);

		event EventHandler<FieldEventArgs<ContentFeedContent>> Created;
		event EventHandler<FieldEventArgs<string>> Error;
	}
}

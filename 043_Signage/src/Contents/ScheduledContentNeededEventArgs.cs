/*
 * Carries a content name to ScheduledContentNeeded handlers, which set Result to the matching
 * scheduled content or leave it null.
 */
using ContentManager.DataModel;
using System;

namespace Signage.Contents;

public class ScheduledContentNeededEventArgs : EventArgs
{
    public ScheduledContentNeededEventArgs(string contentName)
    {
        ContentName = contentName;
    }

    public string ContentName { get; }

    public ScheduledContent? Result { get; set; }
}

/*
 * Event data naming the sending player, a content item with its schedule entry, query arguments
 * and the source event, each set once in the constructor.
 */
using ContentManager.DataModel;
using System;
namespace Signage.Contents
{
    public class PushEventArgs : EventArgs
    {
        public readonly ContentPlayer ContentPlayer;
        public readonly Content Content;
        public readonly ScheduledContent ScheduledContent;
        public readonly QueryContainer Arguments;
        public readonly Event SourceEvent;

        public PushEventArgs(ContentPlayer cp, Content c, ScheduledContent sc, QueryContainer args, Event sourceEvent)
        {
            this.ContentPlayer = cp;
            Content = c;
            ScheduledContent = sc;
            Arguments = args;
            SourceEvent = sourceEvent;
        }
    }
}

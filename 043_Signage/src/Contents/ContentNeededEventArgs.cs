/*
 * Carries a content id to event handlers, which may set Result to supply the matching content.
 */
using System;
using ContentManager.DataModel;


namespace Signage.Contents;


public class ContentNeededEventArgs : EventArgs
{
    public ContentNeededEventArgs(Guid contentId)
    {
        ContentId = contentId;
    }


    public Guid ContentId { get; }
    public Content? Result { get; set; }
}

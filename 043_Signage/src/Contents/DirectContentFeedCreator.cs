/*
 * Feed creator for content that already is a ContentFeedContent. Start ignores its context and
 * arguments and raises Created synchronously with the wrapped content. Error can never fire,
 * because its accessors discard handlers.
 */
using System;
using ContentManager.DataModel;
using ContentManager.Util;
using Signage.Assets;

namespace Signage.Contents
{
    class DirectContentFeedCreator : IContentFeedCreator
    {
        private readonly ContentFeedContent _content;

        public DirectContentFeedCreator(ContentFeedContent content)
        {
            _content = content ?? throw new ArgumentNullException("content");
        }

        public bool ForwardPlayBehaviors { get { return _content.ForwardPlayBehaviors; } }

        protected virtual void OnCreated(FieldEventArgs<ContentFeedContent> e)
        {
            // Copies the delegate to a local before the null check, so a handler removed in
            // between cannot cause a null invoke.
            EventHandler<FieldEventArgs<ContentFeedContent>>? eh = Created;

            if (eh != null)
            {
                eh(this, e);
            }
        }

        public event EventHandler<FieldEventArgs<ContentFeedContent>>? Created;
        public event EventHandler<FieldEventArgs<string>> Error { add { } remove { } }

        public void Start(ZalvaTro.Download.Context.IPlayerContext context, QueryContainer? arguments)
        {
            OnCreated(FieldEventArgs.Create(_content));
        }
    }
}

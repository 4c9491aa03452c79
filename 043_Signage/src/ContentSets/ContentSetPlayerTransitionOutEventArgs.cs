/*
 * Wraps a content player's transition-out arguments for listeners at content set level; the field
 * is public and can be replaced.
 */
using Signage.Contents;
using System;

namespace Signage.ContentSets
{
    public class ContentSetPlayerTransitionOutEventArgs : EventArgs
    {
        /// <exclude/>
        public TransitionOutEventArgs PlayerArgs;

        /// <exclude/>
        public ContentSetPlayerTransitionOutEventArgs(TransitionOutEventArgs playerArgs)
        {
            PlayerArgs = playerArgs;
        }
    }
}

/*
 * Carries a resource key to a handler, which can put the looked-up text into ResourceString for
 * the raiser.
 */
using System;
namespace ContentManager.UI.Workflow
{
    public class NeedResourceStringEventArgs : EventArgs
    {
        public NeedResourceStringEventArgs(string resourceKey)
        {
            ResourceKey = resourceKey;
        }

        public string ResourceKey { get; private set; }

        public string ResourceString { get; set; }
    }
}

/*
 * Carries an asset failure to Error handlers as a RuntimeError plus an optional dynamic URL path;
 * the single-argument constructor leaves the path null.
 */
using ContentManager.Util;
using System;

namespace Signage.Assets
{
    public class AssetsErrorEventArgs : EventArgs
    {
        public AssetsErrorEventArgs(Exception ex, string? path)
            : this(new RuntimeError(ex), path)
        {
        }

        public AssetsErrorEventArgs(RuntimeError re)
            : this(re, null)
        {
        }

        public AssetsErrorEventArgs(RuntimeError re, string? path)
        {
            this.RuntimeError = re;
            this.DynamicUrlPath = path;
        }

        public RuntimeError RuntimeError { get; }

        public string? DynamicUrlPath { get; }
    }
}

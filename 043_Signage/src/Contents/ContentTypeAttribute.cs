using System;

namespace Signage.Contents
{
    /// <summary>
    /// Marks a player class with the content type it plays.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ContentTypeAttribute : Attribute
    {
        public Type ContentType { get; }

        public ContentTypeAttribute(Type contentType)
        {
            ContentType = contentType;
        }
    }
}

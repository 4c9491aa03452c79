// Stand-in for CefSharp's JavaScript binding repository (not served by any registry): keeps the .NET objects bound
// to JavaScript names. The stand-in runs no script, so nothing calls into them.
using System;
using System.Collections.Generic;

namespace CefSharp
{
    public class JavascriptBindingSettings
    {
        /// <summary>Whether bound objects are there before the page asks for them.</summary>
        public bool LegacyBindingEnabled { get; set; }
    }

    public class JavascriptObjectRepository
    {
        private readonly Dictionary<string, object> _objects = new Dictionary<string, object>();

        public JavascriptBindingSettings Settings { get; } = new JavascriptBindingSettings();

        /// <summary>Turns .NET member names into JavaScript names; null keeps them as they are.</summary>
        public IJavascriptNameConverter NameConverter { get; set; }

        /// <summary>Binds <paramref name="objectToBind"/> to <paramref name="name"/>; a name can be bound once.</summary>
        public void Register(string name, object objectToBind, BindingOptions options)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("A name is required.", nameof(name));
            if (objectToBind is null) throw new ArgumentNullException(nameof(objectToBind));
            lock (_objects)
            {
                if (_objects.ContainsKey(name))
                {
                    throw new ArgumentException($"An object is already bound with the name {name}.", nameof(name));
                }
                _objects.Add(name, objectToBind);
            }
        }
    }
}

// Stand-in for the outside update engine's UpdateContext (the engine is not served by any registry).
// The host fills SharedProperties with values shared between the update's actions and gives the log writer.
using System;
using System.Collections;
using System.IO;

namespace Kjs.AppLife.Update.Engine.Core
{
    public class UpdateContext
    {
        public UpdateContext(TextWriter log)
        {
            Log = log ?? throw new ArgumentNullException(nameof(log));
        }

        public IDictionary SharedProperties { get; } = new Hashtable();

        public TextWriter Log { get; }
    }
}

// Stand-in for the Logz.io shipper library (not served by any registry): the shipper's own diagnostic log.
using System;

namespace Logzio.DotNet.Core.InternalLogger
{
    public interface IInternalLogger
    {
        void Log(Exception ex, string message, params object[] args);
    }
}

using System.Collections.Generic;
using ZalvaTro.ContentPlayerShared.IPC;

namespace ContentPlayerService
{
    /// <summary>
    /// Sends a request to every connected player listener; the result maps each listener to whether it succeeded.
    /// </summary>
    public interface IListenerRequestor
    {
        Dictionary<ContentPlayerMessageSender, bool> SendRequestToListeners<T>(PlayerRequest request) where T : PlayerResponse, new();
    }
}

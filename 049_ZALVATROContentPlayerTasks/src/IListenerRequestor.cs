/*
 * Sends a request to listeners, expecting responses of type T, and returns one bool per message
 * sender.
 */
using System.Collections.Generic;
using ZalvaTro.ContentPlayerShared.IPC;

namespace ZALVATRO.ContentPlayerTasks
{
  public interface IListenerRequestor
  {
    Dictionary<ContentPlayerMessageSender, bool> SendRequestToListeners<T>(PlayerRequest request) where T : PlayerResponse, new();
  }
}

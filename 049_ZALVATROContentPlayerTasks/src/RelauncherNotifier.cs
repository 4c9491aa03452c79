using System;
using System.Threading.Tasks;
using ZalvaTro.ContentPlayerShared.IPC;

namespace ZALVATRO.ContentPlayerTasks
{
    /// <summary>
    /// Tells the relauncher (the program that restarts the player's programs after a software
    /// update) that the service is up again. Without a relauncher listening, the request fails
    /// and is only logged.
    /// </summary>
    internal class RelauncherNotifier
    {
        public void Run()
        {
            var sender = new RelauncherMessageSender(PipeNames.RelauncherServerPipeName);
            sender.SendUpdateComplete().ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    Logging.Logger.Info("Relauncher not notified: " + t.Exception.GetBaseException().Message);
                }
                sender.Dispose();
            }, TaskScheduler.Default);
        }
    }
}

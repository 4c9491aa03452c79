/*
 * Keeps a single MainFormController in a lazily created static host, so code without a reference
 * can reach it through HostedController, which yields null until Create has run.
 */
namespace ContentManager.UI
{
    public sealed class MainFormControllerHost
    {
        private static readonly object _syncRoot = new object();
        private static volatile MainFormControllerHost _instance;

        private MainFormControllerHost(MainFormController controller)
        {
            Controller = controller;
        }

        /// <summary>
        /// Only the first call's controller is kept; later calls return the existing host and
        /// ignore their argument. The second null check inside the lock stops two racing threads
        /// from both creating a host.
        /// </summary>
        public static MainFormControllerHost Create(MainFormController controller)
        {
            if (_instance == null)
            {
                lock (_syncRoot)
                {
                    if (_instance == null)
                    {
                        _instance = new MainFormControllerHost(controller);
                    }
                }
            }

            return _instance;
        }

        public static MainFormController HostedController
        {
            get { return _instance?.Controller; }
        }

        private MainFormController Controller { get; }
    }
}

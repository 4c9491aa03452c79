/*
 * Copies whichever multicast parameters are supplied into device settings. SyncRole, address and
 * port are stored as raw text in the Expr properties, while MulticastTtl must parse as an integer.
 * Absent parameters leave their settings unchanged.
 */
namespace ZALVATRO.ContentPlayerTasks.Commands {
    internal class ConfigureMulticastExecutor : CommandGeneralExecutor {
        public ConfigureMulticastExecutor(MainTask mainTask, ContentManager.DataModel.PlayerCommandGeneral command) : base(mainTask, command) { }
        protected override void ExecuteInternal() {
            if (TryGetParameterValue("SyncRole", out string text))
                DeviceSettings.SyncTypeExpr = text;

            if (TryGetParameterValue("MulticastIPAddress", out text))
                DeviceSettings.MulticastIPAddressExpr = text;

            if (TryGetParameterValue("MulticastPort", out text))
                DeviceSettings.MulticastPortExpr = text;

            // A non-integer TTL throws after any earlier text settings were already assigned, and
            // those assignments stay.
            if (ParameterExists("MulticastTtl"))
                DeviceSettings.MulticastTtl = IntegerParameterValue("MulticastTtl");
        }
    }
}

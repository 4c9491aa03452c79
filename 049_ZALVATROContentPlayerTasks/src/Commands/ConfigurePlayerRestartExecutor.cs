/*
 * Configures scheduled player restarts in device settings, then calls the main task's
 * ConfigurePlayerRestarter. The schedule is either a time of day or a repeating interval, chosen
 * by which of TimeOfDay or Interval is present. Giving both is rejected before anything changes;
 * giving neither keeps the current schedule.
 */
using ContentManager.DataModel;

namespace ZALVATRO.ContentPlayerTasks.Commands {
    internal class ConfigurePlayerRestartExecutor : CommandGeneralExecutor {
        public ConfigurePlayerRestartExecutor(MainTask mainTask, ContentManager.DataModel.PlayerCommandGeneral command) : base(mainTask, command) { }
        protected override void ExecuteInternal() {
            bool a = ParameterExists("TimeOfDay");
            bool b = ParameterExists("Interval");

            if (a & b) {
                throw new System.ArgumentException("ConfigurePlayerRestartExecutor: Cannot specify both TimeOfDay and Interval parameters.");
            }

            // Enabled is optional; when it is absent, only the schedule can change.
            if (ParameterExists("Enabled"))
                DeviceSettings.WantPlayerRestart = BooleanParameterValue("Enabled");

            // Each branch sets the value and its recurrence type together, so the type always
            // names the value just written.
            if (a) {
                DeviceSettings.PlayerRestartTime = DateTimeParameterValue("TimeOfDay");
                DeviceSettings.PlayerRestartRecurrenceType = RecurringTimeType.TimeOfDay;
            } else if (b) {
                DeviceSettings.PlayerRestartInterval = TimeSpanParameterValue("Interval");
                DeviceSettings.PlayerRestartRecurrenceType = RecurringTimeType.Interval;
            }

            // Called even when no parameter was supplied, so the restarter is configured from
            // whatever the settings now hold.
            MainTask.ConfigurePlayerRestarter();
        }
    }
}

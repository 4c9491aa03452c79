/*
 * Carries a floor index, message text and data flag, plus the inherited Cancel flag a handler can
 * set.
 */
namespace ContentManager.UI.Wayfinding;

using System.ComponentModel;

class WayfindingDialogQueryFloorDeleteEventArgs : CancelEventArgs {
    public int FloorIndex { get; }
    public string Message { get; }
    public bool HasData { get; }
    /// <summary>
    /// Stores each argument as given, with no range or null checks.
    /// </summary>
    public WayfindingDialogQueryFloorDeleteEventArgs(int floorIndex, string message, bool hasData) {
        FloorIndex = floorIndex;
        Message = message;
        HasData = hasData;
    }
}

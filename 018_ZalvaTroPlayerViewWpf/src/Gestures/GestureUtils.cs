/*
 * Decides whether Windows touch input is available and maps interactive behaviors to hit-test
 * gesture flags. Detection scans the tablet devices once and caches the answer. It ignores touch
 * devices whose name or product ID is on a small deny list, and logs a device report when info
 * logging is on. CanUseWindowsTouch also requires the UseWindowsTouch control-metrics setting. The
 * hit-test helpers OR together one flag per interactive trigger event.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Input;
using ContentManager.DataModel;
using ZalvaTro.Contracts.Gestures;
using Signage;

#endregion

namespace ZalvaTro.PlayerViewWpf.Gestures;

public static class GestureUtils
{
    #region IsWindowsTouch

    /// <summary>
    /// Computed on first access and kept in the nullable field, so devices attached later are not
    /// seen.
    /// </summary>
    public static bool IsWindowsTouchDetected => _isWindowsTouchDetected ??= ComputeIsTouchDetected();

    private static bool? _isWindowsTouchDetected;

    private static bool ComputeIsTouchDetected()
    {
        // Set when at least one Touch-type device is not on the deny list; pen-type devices never
        // set it.
        bool result = false;
        // Device details are appended only when info logging is on, although the builder is always
        // created.
        StringBuilder sb = new("Touch device report:");
        foreach (TabletDevice tab in Tablet.TabletDevices)
        {
            if (Logging.Logger.IsInfoEnabled)
            {
                sb.AppendLine();
                sb.AppendLine("* Name: " + tab.Name);
                sb.AppendLine("  ProductId: " + tab.ProductId);
                sb.AppendLine("  Type: " + tab.Type);
                sb.Append("  Hardware caps: " + tab.TabletHardwareCapabilities);
            }

            if (tab.Type == TabletDeviceType.Touch)
            {
                if (IsBadDevice(tab))
                {
                    if (Logging.Logger.IsInfoEnabled)
                    {
                        sb.AppendLine();
                        sb.Append(
                            "  This device incorrectly reports itself as a Windows Touch-enabled device, and will be ignored.");
                    }
                }
                else
                {
                    result = true;
                }
            }
        }

        if (Logging.Logger.IsInfoEnabled)
        {
            sb.AppendLine();
            if (result)
            {
                sb.Append("Touch device detected. Will use Windows Manipulation events.");
            }
            else
            {
                sb.Append("No touch device detected. Will use mouse events and emulate manipulation.");
            }

            Logging.Logger.Info(sb);
        }

        return result;
    }

    /// <summary>
    /// Matched case-insensitively, names against TabletDevice.Name and IDs against ProductId.
    /// </summary>
    private static readonly string[] _knownBadProductNames = { "VMware Virtual USB Tablet" };
    private static readonly string[] _knownBadProductIDs = { "14133" };

    private static bool IsBadDevice(TabletDevice tab)
    {
        return
            _knownBadProductNames.Contains(tab.Name, StringComparer.OrdinalIgnoreCase) ||
            _knownBadProductIDs.Contains(tab.ProductId, StringComparer.OrdinalIgnoreCase);
    }

    #endregion

    #region CanUseWindowsTouch
    // Determine if we can use Windows 7 Touch manipulation events.
    // Override control metrics and set UseWindowsTouch = "true" to allow Manipulation events.

    public static bool CanUseWindowsTouch => IsWindowsTouchDetected &&
                                             ControlMetrics.Instance.UseWindowsTouch;
    #endregion

    #region Hit Test

    /// <summary>
    /// Null behaviors give None. Each behavior is wrapped as an InteractiveTriggerEvent so that it
    /// shares the trigger-event mapping.
    /// </summary>
    public static HitTestGestureTypes HitTestInteractiveBehaviors(
        IEnumerable<InteractiveClickBehavior> behaviors)
    {
        IEnumerable<TriggerEvent> triggerEvents =
            behaviors is null
                ? Enumerable.Empty<TriggerEvent>()
                : behaviors.Select(behavior => new InteractiveTriggerEvent(behavior));
        return HitTestTriggerEvents(triggerEvents);
    }

    /// <summary>
    /// Trigger events that are not interactive are skipped. Touch, Pan and Touch give Touch|Pan,
    /// because duplicates merge.
    /// </summary>
    public static HitTestGestureTypes HitTestTriggerEvents(IEnumerable<TriggerEvent> triggerEvents)
    {
        HitTestGestureTypes result = HitTestGestureTypes.None;

        if (triggerEvents is not null)
        {
            IEnumerable<GestureType> gestures =
                triggerEvents.OfType<InteractiveTriggerEvent>().Select(interactiveEvent =>
                    interactiveEvent.Gesture);
            foreach (GestureType gesture in gestures)
            {
                result |= ResponseGestureFromGestureType(gesture);
            }
        }

        return result;
    }

    /// <summary>
    /// An unmapped GestureType throws, which aborts the whole hit test.
    /// </summary>
    private static HitTestGestureTypes ResponseGestureFromGestureType(GestureType gesture)
    {
        return gesture switch
        {
            GestureType.Touch => HitTestGestureTypes.Touch,
            GestureType.Swipe => HitTestGestureTypes.Swipe,
            GestureType.TwoTouch => HitTestGestureTypes.TwoTouch,
            GestureType.Pan => HitTestGestureTypes.Pan,
            _ => throw new ArgumentException("ResponseFromBehavior: Unknown gesture value \"" + gesture + "\".")
        };
    }
    #endregion
}

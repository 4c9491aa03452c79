/*
 * Lists the kinds of trigger event as five named values.
 */
namespace ContentManager.UI.Forms.Triggers
{
    /// <summary>Types of Trigger Events.</summary>
    public enum TriggerEventType
    {
        Interactivity,
        Play,
        Stop,
        Variable,
        Route
    }
}

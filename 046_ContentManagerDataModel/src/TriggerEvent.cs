/*
 * Lists each concrete trigger subclass with XmlInclude, so XmlSerializer can write and read them
 * through members typed as TriggerEvent.
 */
using System;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    [Serializable]
    [XmlInclude(typeof(InteractiveTriggerEvent))]
    [XmlInclude(typeof(PlayTriggerEvent))]
    [XmlInclude(typeof(StopTriggerEvent))]
    [XmlInclude(typeof(VariableTriggerEvent))]
    [XmlInclude(typeof(RouteTriggerEvent))]
    public abstract class TriggerEvent : BaseLevel
    {
    }
}

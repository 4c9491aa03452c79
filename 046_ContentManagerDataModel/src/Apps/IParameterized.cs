/*
 * Marks a type that exposes a settable, string-keyed map of string parameter values.
 */
using System.Collections.Generic;
namespace ContentManager.DataModel.Apps
{
    public interface IParameterized
    {
        IDictionary<string, string> EffectiveParameters { get; set; }
    }
}

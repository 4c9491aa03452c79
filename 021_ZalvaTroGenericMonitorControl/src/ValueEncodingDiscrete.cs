using System.Collections.Generic;

namespace ZalvaTro.GenericMonitorControl
{
    /// <summary>
    /// A finite set of named values, each sent and received as its own hex string.
    /// </summary>
    public class ValueEncodingDiscrete : IValueEncoding
    {
        public List<Mapping> Mappings { get; }

        public ValueEncodingDiscrete() : this(new List<Mapping>()) { }

        public ValueEncodingDiscrete(List<Mapping> mappings)
        {
            Mappings = mappings;
        }

        public ValueEncodingType EncodingType() => ValueEncodingType.Discrete;
    }
}

/*
 * Holds per-deployment playback flags and a name-to-value variable map. The dictionary itself is
 * ignored by XML, so the map is written as an array of two-element string arrays under the element
 * name Variables. The dictionary is created with Event.Comparer, and deserialization refills that
 * same instance, so the comparer stays in effect.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace ContentManager.DataModel
{
    [Serializable]
    public class DeploymentAttributes
    {

        [ExternalProperty("isPlaying")]
        public virtual bool IsPlaying
        {
            get { return _isPlaying; }
            set { _isPlaying = value; }
        }

        [ExternalProperty("canUseAsOverride")]
        public virtual bool CanUseAsOverride
        {
            get { return _canUseAsOverride; }
            set { _canUseAsOverride = value; }
        }

        [XmlIgnore]
        [ExternalProperty("variables")]
        public virtual IDictionary<string, string> Variables
        {
            get { return _variables; }
            set { _variables = value; }
        }

        /// <summary>
        /// The getter emits one [name, value] pair per key in dictionary order. The setter clears
        /// first and treats null as empty. It reads only elements 0 and 1 of each pair, and a later
        /// duplicate name overwrites an earlier one.
        /// </summary>
        [XmlArray(nameof(Variables))]
        public virtual string[][] SerializedVariables
        {
            get
            {
                var result = new string[_variables.Keys.Count][];
                int i = 0;
                foreach (var name in _variables.Keys)
                {
                    var value = _variables[name];
                    result[i] = new[] { name, value };
                    ++i;
                }
                return result;
            }
            set
            {
                _variables.Clear();
                if (value != null)
                {
                    foreach (var nameValuePair in value)
                    {
                        var name = nameValuePair[0];
                        var val = nameValuePair[1];
                        _variables[name] = val;
                    }
                }
            }
        }

        #region Methods
        /// <summary>
        /// Returns null for unknown names instead of throwing.
        /// </summary>
        public virtual string VariableValue(string name)
        {
            _variables.TryGetValue(name, out var result);
            return result;
        }

        public virtual bool TryGetVariableValue(string name, out string value)
        {
            return _variables.TryGetValue(name, out value);
        }
        #endregion

        #region Private fields

        private bool _isPlaying;
        /// <summary>
        /// New instances default to being usable as an override.
        /// </summary>
        private bool _canUseAsOverride = true;
        private IDictionary<string, string> _variables = new Dictionary<string, string>(Event.Comparer);

        #endregion
    }
}

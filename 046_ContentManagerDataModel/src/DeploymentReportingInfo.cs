/*
 * Describes a deployment for reporting: its ids and name, the chain of locations it sits in, and
 * an ordered list of named variables. Both lists are stored as lists of KeyValuePair. They reach
 * XML through arrays of SerializableKeyValuePair whose setters clear and refill them.
 * CreateFromChannel fills everything from a Channel, ordering locations from the outermost parent
 * down. It then adds each reporting variable name from the settings with no value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    public class DeploymentReportingInfo
    {

        public string? DeploymentId { get; set; }

        public string? DeploymentName { get; set; }

        public Guid DeploymentUniqueId { get; set; }

        /// <summary>
        /// Appends without checking for an existing id, so the list keeps insertion order and may
        /// hold duplicates.
        /// </summary>
        public void AddLocation(Guid uniqueId, string name)
        {
            _locations.Add(new KeyValuePair<Guid, string>(uniqueId, name));
        }

        public IEnumerable<KeyValuePair<Guid, string>> Locations => _locations;

        /// <summary>
        /// Reading builds a fresh array; writing clears the list first and treats a null array as
        /// empty.
        /// </summary>
        [XmlArray("Locations")]
        public SerializableKeyValuePair<Guid, string?>[] SerializedLocations
        {
            get => Locations.Select(x => new SerializableKeyValuePair<Guid, string?>(x.Key, x.Value)).ToArray();
            set
            {
                _locations.Clear();
                if (value != null)
                {
                    foreach (var pair in value)
                    {
                        _locations.Add(new KeyValuePair<Guid, string>(pair.Key, pair.Value!));
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the first entry whose name matches and whose value differs, then stops. Returns
        /// false both when the name is missing and when it already holds varValue, because an equal
        /// value, compared ordinally by ==, is skipped.
        /// </summary>
        public bool SetVariableValue(string varName, string varValue)
        {
            var idx = 0;
            var foundVar = false;
            foreach (var v in _variables)
            {
                if (v.Key == varName && v.Value != varValue)
                {
                    _variables[idx] = new KeyValuePair<string, string>(varName, varValue);
                    foundVar = true;
                    break;
                }
                ++idx;
            }
            return foundVar;
        }

        /// <summary>
        /// Adds only when no entry has this name, so a second call with a different value is
        /// ignored and SetVariableValue must be used to change it. The value defaults to null.
        /// </summary>
        public void AddVariable(string varName, string? varValue = null)
        {
            if (_variables.All(x => x.Key != varName))
            {
                _variables.Add(new KeyValuePair<string, string>(varName, varValue!));
            }
        }

        /// <summary>
        /// Returns a snapshot list, while Variables exposes the live list.
        /// </summary>
        public IEnumerable<string> VariableNames => _variables.Select(x => x.Key).ToList();

        public IEnumerable<KeyValuePair<string, string>> Variables => _variables;

        public bool HasVariables => _variables.Count > 0;

        /// <summary>
        /// Same clear-and-refill scheme as the locations, keeping entry order and allowing
        /// duplicate names read from XML.
        /// </summary>
        [XmlArray("Variables")]
        public SerializableKeyValuePair<string, string?>[] SerializedVariables
        {
            get => _variables.Select(x => new SerializableKeyValuePair<string, string?>(x.Key, x.Value)).ToArray();
            set
            {
                _variables.Clear();
                if (value != null)
                {
                    foreach (var pair in value)
                    {
                        _variables.Add(new KeyValuePair<string, string>(pair.Key, pair.Value!));
                    }
                }
            }
        }

        /// <summary>
        /// Walks from channel.Location through each ParentLocation, then adds them in reverse. For
        /// example, Floor, then Building, then Campus is stored as Campus, Building, Floor. With
        /// null settings no variables are added.
        /// </summary>
        public static DeploymentReportingInfo CreateFromChannel(Channel channel, DatabaseSettings? settings)
        {
            var result = new DeploymentReportingInfo
            {
                DeploymentId = channel.DeploymentId,
                DeploymentUniqueId = channel.UniqueId,
                DeploymentName = channel.Name
            };

            var locations = new List<Tuple<Guid, string>>();
            for (var loc = channel.Location; loc != null; loc = loc.ParentLocation)
            {
                locations.Add(new Tuple<Guid, string>(loc.UniqueId, loc.Name));
            }

            for (var i = locations.Count - 1; i >= 0; --i)
            {
                result.AddLocation(locations[i].Item1, locations[i].Item2);
            }

            if (settings != null)
            {
                foreach (var varName in settings.ReportVariables)
                {
                    result.AddVariable(varName);
                }
            }

            return result;
        }

        private readonly List<KeyValuePair<Guid, string>> _locations = new List<KeyValuePair<Guid, string>>();
        private readonly List<KeyValuePair<string, string>> _variables = new List<KeyValuePair<string, string>>();
    }
}

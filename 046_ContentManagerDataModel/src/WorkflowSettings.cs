/*
 * Holds the workflow settings: a list of named approval configurations, one of them named as the
 * root, per-message-type e-mail subject and body overrides that fall back to built-in defaults,
 * and the SMTP properties used for notifications. XML serialization goes through the Serializable*
 * mirror properties, which copy data into and out of the private list and dictionaries. The plain
 * properties route their changes through the base class's ProcessChange helpers instead. Validity
 * checks and name lookups both resolve through ConfigurationForName, so a missing or unknown name
 * falls back to the first configuration.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using ContentManager.Util;
using System.Linq;
using ZalvaTro.Base;

namespace ContentManager.DataModel
{
    public class WorkflowSettings : BaseLevel
    {
        /// <summary>
        /// The list instance is never replaced: both setters change its contents in place, so the
        /// Configurations getter always returns this same live list.
        /// </summary>
        private readonly List<WorkflowConfiguration> _configurations = new List<WorkflowConfiguration>();
        /// <summary>
        /// Holds only explicit overrides; a message type with no entry here uses
        /// WorkflowDefaultTemplates. The field is not readonly because Assign may swap in another
        /// dictionary instance.
        /// </summary>
        private IDictionary<WorkflowMessageType, string> _subjectTemplates = new Dictionary<WorkflowMessageType, string>();
        private IDictionary<WorkflowMessageType, string> _bodyTemplates = new Dictionary<WorkflowMessageType, string>();
        private string _rootConfigurationName;
        private SmtpConnectionProperties _notificationConnectionProperties;

        /// <summary>
        /// Kept out of XML; the list is written and read through SerializableConfigurations
        /// instead.
        /// </summary>
        [XmlIgnore]
        [ExternalProperty("property_workflowConfigurations")]
        public virtual IEnumerable<WorkflowConfiguration> Configurations
        {
            get { return _configurations; }
            set
            {
                ProcessListChange(_configurations, value, "Workflow configurations");
            }
        }

        [XmlArray("Configurations")]
        public virtual WorkflowConfiguration[] SerializableConfigurations
        {
            // Returns a snapshot array, so changes made to the returned array do not reach the
            // underlying list.
            get { return Configurations == null ? new WorkflowConfiguration[0] : Configurations.ToArray(); }
            set
            {
                // Clears and refills the list directly, without going through ProcessListChange; a
                // null value leaves the list empty.
                _configurations.Clear();
                if (value != null) _configurations.AddRange(value);
            }
        }

        /// <summary>
        /// Under the XmlSerializer "Specified" convention, returning false keeps the inherited Name
        /// out of the serialized XML.
        /// </summary>
        public override bool NameSpecified => false;

        [ExternalProperty("property_rootWorkflowConfigurationName")]
        public string RootConfigurationName
        {
            get { return _rootConfigurationName; }
            set
            {
                ProcessChange(ref _rootConfigurationName, value, "Root configuration name");
            }
        }

        public string SubjectForMessageType(WorkflowMessageType messageType)
        {
            string result = string.Empty;
            // Any stored entry wins, even a null or empty string; the default is used only when
            // the key is absent.
            if (!_subjectTemplates.TryGetValue(messageType, out result))
            {
                result = WorkflowDefaultTemplates.SubjectForEvent(messageType);
            }

            return result;
        }

        public void SetSubjectForMessageType(WorkflowMessageType messageType, string subject)
        {
            _subjectTemplates[messageType] = subject;
        }

        public string BodyForMessageType(WorkflowMessageType messageType)
        {
            string result = string.Empty;
            if (!_bodyTemplates.TryGetValue(messageType, out result))
            {
                result = WorkflowDefaultTemplates.BodyForEvent(messageType);
            }

            return result;
        }

        public void SetBodyForMessageType(WorkflowMessageType messageType, string subject)
        {
            _bodyTemplates[messageType] = subject;
        }

        public SmtpConnectionProperties NotificationConnectionProperties
        {
            get { return _notificationConnectionProperties; }
            set
            {
                // A value that fails validation is stored as null, so assigning invalid properties
                // clears any properties that were set before.
                var valid = (SmtpConnectionProperties.IsValid(value) ? value : null);
                ProcessChange(ref _notificationConnectionProperties, valid,
                    "Workflow notification connection properties");
            }
        }

        /// <summary>
        /// Validity is checked again here, so this is false both when nothing was assigned and when
        /// stored properties are not valid.
        /// </summary>
        public bool NotificationConfigured =>
            NotificationConnectionProperties != null && SmtpConnectionProperties.IsValid(NotificationConnectionProperties);

        /// <summary>
        /// Falls back to the first configuration when no name matches, and returns null only when
        /// the list is empty; with configurations "A" and "B", asking for "C" yields "A".
        /// </summary>
        public WorkflowConfiguration ConfigurationForName(string name)
        {
            return Configurations.FirstOrDefault(x => x.Name == name) ?? Configurations.FirstOrDefault();
        }

        [XmlElement("EmailSubjectTemplates")]
        public SerializableDictionary<WorkflowMessageType, string> SerializableEmailSubjectTemplates
        {
            // Builds a new copy on every read, so edits to the returned dictionary are not stored.
            get { return new SerializableDictionary<WorkflowMessageType, string>(_subjectTemplates); }
            set
            {
                // Replaces every stored subject override; a null value leaves no overrides, and a
                // repeated key keeps the last value.
                _subjectTemplates.Clear();
                if (value != null)
                {
                    foreach (KeyValuePair<WorkflowMessageType, string> item in value)
                    {
                        _subjectTemplates[item.Key] = item.Value;
                    }
                }
            }
        }

        [XmlElement("EmailBodyTemplates")]
        public SerializableDictionary<WorkflowMessageType, string> SerializableEmailBodyTemplates
        {
            get { return new SerializableDictionary<WorkflowMessageType, string>(_bodyTemplates); }
            set
            {
                // Same replace-all rule as for subjects: a null value clears every body override.
                _bodyTemplates.Clear();
                if (value != null)
                {
                    foreach (KeyValuePair<WorkflowMessageType, string> item in value)
                    {
                        _bodyTemplates[item.Key] = item.Value;
                    }
                }
            }
        }

        public virtual bool IsValid
        {
            get
            {
                bool valid = false;
                // Because ConfigurationForName falls back, an unknown or null root name validates
                // the first configuration; this is false only when there are no configurations or
                // the resolved one is invalid.
                WorkflowConfiguration workflow = ConfigurationForName(RootConfigurationName);
                if (workflow != null)
                {
                    valid = workflow.IsValid;
                }

                return valid;
            }
        }

        #region Base class overrides
        /// <summary>
        /// Templates are compared by their stored overrides, so an override whose text equals the
        /// default still differs from having no entry.
        /// </summary>
        public override bool Equals(object obj)
        {
            WorkflowSettings toCompare = obj as WorkflowSettings;
            if (toCompare == null) return false;
            if (ReferenceEquals(this, obj)) return true;

            return EqualsHelpers.ListEquals(Configurations, toCompare.Configurations)
                && RootConfigurationName == toCompare.RootConfigurationName
                && EqualsHelpers.ObjectEquals(NotificationConnectionProperties, toCompare.NotificationConnectionProperties)
                && EqualsHelpers.DictionaryEquals(_bodyTemplates, toCompare._bodyTemplates)
                && EqualsHelpers.DictionaryEquals(_subjectTemplates, toCompare._subjectTemplates);
        }

        /// <summary>
        /// Combines the same fields that Equals compares, so settings that are equal also hash
        /// equally.
        /// </summary>
        public override int GetHashCode()
        {
            int configurationshash = HashHelper.GetHashCode(Configurations);
            int bodyTemplateHash = EqualsHelpers.DictionaryGetHashCode(_bodyTemplates);
            int subjectTemplateHash = EqualsHelpers.DictionaryGetHashCode(_subjectTemplates);
            return HashHelper.GetHashCode(configurationshash, bodyTemplateHash, subjectTemplateHash,
                RootConfigurationName, NotificationConnectionProperties);
        }

        public override void Assign(object source)
        {
            if (!ReferenceEquals(this, source))
            {
                base.Assign(source);
                WorkflowSettings workflowSettings = (WorkflowSettings)source;
                // When not cloning, the source's objects themselves are taken. The template
                // dictionaries are then shared, so later Set* calls on either instance affect
                // both. Those two fields are assigned directly, bypassing ProcessChange.
                Configurations = Cloning ? CloneEnumerable(workflowSettings.Configurations) : workflowSettings.Configurations;
                RootConfigurationName = workflowSettings.RootConfigurationName;
                NotificationConnectionProperties = Cloning ? Clone(workflowSettings.NotificationConnectionProperties) : workflowSettings.NotificationConnectionProperties;
                _bodyTemplates = Cloning ? CloneDictionary(workflowSettings._bodyTemplates) : workflowSettings._bodyTemplates;
                _subjectTemplates = Cloning ? CloneDictionary(workflowSettings._subjectTemplates) : workflowSettings._subjectTemplates;
            }
        }
        #endregion
    }
}

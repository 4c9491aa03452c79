/*
 * Represents one permission rule: a subject id, an operation and the access granted for it. The
 * two enums are also exposed as strings for XML serialization. AccessControlList holds these
 * entries and evaluates them, matching on SubjectId and Operation. Equality and hashing use only
 * subject, operation and access, so the Inherited flag never makes two entries differ.
 */
using System;
using System.Xml.Serialization;
using ContentManager.Util;

namespace ContentManager.DataModel.Security
{
    [Serializable]
    public class AccessControlEntry : BaseLevel
    {
        #region Public Properties
        /// <summary>
        /// Defaults to LevelEditProperties, which is also the default the Operation string setter
        /// passes to EnumUtils.Convert.
        /// </summary>
        Operation _operation = Operation.LevelEditProperties;
        OperationAccess _access;
        Guid _subjectId;

        [XmlElement("Subject")]
        public virtual Guid SubjectId
        {
            get { return _subjectId; }
            set { _subjectId = value; }
        }

        [XmlIgnore]
        public virtual Operation Operation
        {
            get { return _operation; }
            set { _operation = value; }
        }

        [XmlElement("Operation")]
        public virtual string SerializableOperation
        {
            get { return Operation.ToString(); }
            // The string form is converted back through EnumUtils.Convert, with
            // LevelEditProperties given as the default value.
            set { Operation = EnumUtils.Convert(this, value, Operation.LevelEditProperties); }
        }

        /// <summary>
        /// Does not have a unique name.
        /// </summary>
        [XmlIgnore]
        public override bool NameSpecified => false;

        [XmlIgnore]
        public virtual OperationAccess Access
        {
            get { return _access; }
            set { _access = value; }
        }

        [XmlElement("Access")]
        public virtual string SerializableAccess
        {
            get { return Access.ToString(); }
            set { Access = EnumUtils.Convert(this, value, OperationAccess.None); }
        }

        /// <summary>
        /// Not serialized and not part of Equals or GetHashCode; only Assign copies it between
        /// entries.
        /// </summary>
        [XmlIgnore]
        public virtual bool Inherited { get; set; }
        #endregion

        public AccessControlEntry()
        { }

        /// <summary>
        /// Stores only the subject's UniqueId, not the subject object; a null subject throws
        /// NullReferenceException when UniqueId is read.
        /// </summary>
        public AccessControlEntry(
            Subject subject,
            Operation operation,
            OperationAccess access)
        {
            SubjectId = subject.UniqueId;
            Operation = operation;
            Access = access;
        }

        public override void Assign(object source)
        {
            if (this != source)
            {
                base.Assign(source);
                AccessControlEntry src = (AccessControlEntry)source;
                SubjectId = src.SubjectId;
                Operation = src.Operation;
                Access = src.Access;
                Inherited = src.Inherited;
            }
        }

        public override bool Equals(object obj)
        {
            bool ok = false;
            if (obj != null)
            {
                var ace = obj as AccessControlEntry;
                if (ace != null)
                {
                    // Uses the same three values that GetHashCode combines, so equal entries
                    // always hash alike; a null or non-entry argument gives false.
                    ok = SubjectId == ace.SubjectId && Operation.Equals(ace.Operation) && Access.Equals(ace.Access);
                }
            }
            return ok;
        }

        /// <summary>
        /// XOR of the subject, operation and access hashes, consistent with the three-value
        /// comparison in Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return SubjectId.GetHashCode() ^ Operation.GetHashCode() ^ Access.GetHashCode();
        }
    }
}

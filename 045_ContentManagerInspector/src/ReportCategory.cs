/*
 * Base category that holds a list of components and has virtual display settings, which default to
 * an empty name, no empty components and collapsed display. XmlSerializer reaches the components
 * through SerializableComponents: on write it copies Components into an array, and on read it
 * wraps the array in a new list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace ContentManager.Inspector
{
    [Serializable]
    public class ReportCategory
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public ReportCategory()
        {
            Components = new List<Component>();
        }

        [XmlIgnore]
        public virtual string DisplayName
        {
            get { return string.Empty; }
        }

        [XmlIgnore]
        public virtual bool IncludeEmptyComponents
        {
            get { return false; }
        }

        [XmlIgnore]
        public virtual bool ShowExpanded
        {
            get { return false; }
        }

        [XmlIgnore]
        public List<Component> Components {get;set;}

        [XmlArray("Components")]
        public virtual Component[] SerializableComponents
        {
            get
            {
                // Returns a new array, so changes to it do not affect Components.
                return new List<Component> (Components).ToArray();                
            }
            set
            {
                Components = new List<Component> (value);
            }
        }

    }
}

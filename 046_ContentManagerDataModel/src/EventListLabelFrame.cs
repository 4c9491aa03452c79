/*
 * Defines the frame drawn around formatted text: a base class holds the background color, border
 * color and opacity, and the shape subclasses add a runtime-type check to equality. The Color
 * properties are XML-ignored and are serialized through hex-text properties instead, while the
 * XmlInclude list lets the serializer write the concrete subclass. GetTypesInPriorityOrder finds
 * the subclasses in the assembly by reflection and orders them by the priority on their
 * ExternalPropertyAttribute. TextFormat holds one of these frames and writes its fields into, and
 * reads them back from, its property string.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Serialization;
using ContentManager.Util;
using ZalvaTro.Base;
using System.Linq;

namespace ContentManager.DataModel
{
    /// <summary>
    /// Insstance of BaseLevel representing a text frame. 
    /// Any attributes attached to a text frame should
    /// be added here. Note that the serializer must be assigned
    /// the concrete xxxLabelFrame types for this to serialize
    /// correctly.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(CircleLabelFrame))]
    [XmlInclude(typeof(RectangleLabelFrame))]
    [XmlInclude(typeof(SquareLabelFrame))]
    public class EventListLabelFrame : BaseLevel
    {
        /// <summary>
        /// Overridden only to attach XmlIgnore, so the name inherited from BaseLevel is left out of
        /// the frame's XML.
        /// </summary>
        [XmlIgnore]
        public override string Name
        {
            get
            {
                return base.Name;
            }

            set
            {
                base.Name = value;
            }
        }

        /// <summary>
        /// Excluded from XML; BackColorHtml carries the same value in text form. Defaults to
        /// transparent.
        /// </summary>
        [XmlIgnore]
        public virtual Color BackColor
        {
            get { return _backColor; }
            set { _backColor = value; }
        }

        [XmlIgnore]
        public virtual Color BorderColor
        {
            get { return _borderColor; }
            set { _borderColor = value; }
        }
        /// <summary>
        /// Serialized text view of BackColor. Reads and writes go through Forms.ColorToText and
        /// ColorFromText, so this and BackColor always reflect the one field.
        /// </summary>
        [ExternalPropertyAttribute("property_backgroundColor")]
        public virtual string BackColorHtml
        {
            get { return Forms.ColorToText(BackColor); }
            set { BackColor = ContentManager.Util.Forms.ColorFromText(value); }
        }
        [ExternalPropertyAttribute("property_borderColor")]
        public virtual string BorderColorHtml
        {
            get { return Forms.ColorToText(BorderColor); }
            set { BorderColor = Forms.ColorFromText(value); }
        }
        public virtual int Opacity
        {
            get { return _opacity; }
            set
            {
                // Values from 0 through 255 are enforced, and the default is 255. An out-of-range
                // value throws, so an opacity such as 300 in a property string makes
                // TextFormat.TryParsePropertyString return false.
                if (value < 0 || value > 255)
                {
                    throw new ArgumentException("Opacity value must be in the range from 0 through 255.");
                }
                _opacity = value;
            }
        }
        /// <summary>
        /// Compares only the three frame attributes; Name is not part of equality. The subclasses
        /// check the runtime type before calling this.
        /// </summary>
        public override bool Equals(object obj)
        {
            EventListLabelFrame textFrame = obj as EventListLabelFrame;
            if (textFrame == null)
            {
                return false;
            }
            if (this == obj)
            {
                return true;
            }
            if (!BackColor.Equals(textFrame.BackColor))
            {
                return false;
            }
            if (!BorderColor.Equals(textFrame.BorderColor))
            {
                return false;
            }
            if (Opacity != textFrame.Opacity)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// XORs the same three values that Equals compares, so equal frames hash equally.
        /// </summary>
        public override int GetHashCode()
        {
            return BackColor.GetHashCode() ^
                   BorderColor.GetHashCode() ^
                   Opacity.GetHashCode();
        }
        /// <summary>
        /// Copies the three attributes from another frame. The cast throws InvalidCastException
        /// when source is not an EventListLabelFrame.
        /// </summary>
        public override void Assign(object source)
        {
            if (this != source)
            {
                EventListLabelFrame srcFormat = (EventListLabelFrame)source;
                BackColor = srcFormat.BackColor;
                BorderColor = srcFormat.BorderColor;
                Opacity = srcFormat.Opacity;
            }
        }
        /// <summary>
        /// The shape label falls back to Rectangle for any frame that is neither a CircleLabelFrame
        /// nor a SquareLabelFrame, including an instance of this base class.
        /// </summary>
        public override string ToString()
        {
            string shape = "Rectangle";
            if (this is CircleLabelFrame)
            {
                shape = "Circle";
            }
            else if (this is SquareLabelFrame)
                shape = "Square";
            return string.Format("Shape: {0}; Border color: {1}; Background color: {2}",
                                 new object[] { shape, BorderColorHtml, BackColorHtml });
        }
        #region Serialization
        /// <summary>
        /// Collects the subclasses of this type in its assembly and sorts them ascending by the
        /// OrderPriority of each type's first ExternalPropertyAttribute. A subclass without the
        /// attribute is logged as an error and given int.MaxValue, which sorts it after the others.
        /// </summary>
        public static IList<Type> GetTypesInPriorityOrder()
        {
            Type frameType = typeof(EventListLabelFrame);
            IEnumerable<Type> types = frameType.Assembly.GetTypes().Where(type => type.IsSubclassOf(frameType));
            IDictionary<Type, int> priorities = new Dictionary<Type, int>();
            List<Type> list = new List<Type>();
            foreach (Type type in types)
            {
                list.Add(type);
                object[] attributes = type.GetCustomAttributes(true);
                bool found = false;
                foreach (object attribute in attributes)
                {
                    ExternalPropertyAttribute ext = attribute as ExternalPropertyAttribute;
                    if (ext != null)
                    {
                        priorities[type] = ext.OrderPriority;
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    Logging.Logger.Error("Internal error. External property attribute missing for type \"" + type + "\".");
                    priorities[type] = int.MaxValue;
                }
            }

            list.Sort((type1, type2) => priorities[type1] - priorities[type2]);

            return list;
        }
        #endregion
        private Color _backColor = Color.Transparent;
        private Color _borderColor = Color.Black;
        private int _opacity = 255;
    }
    /// <summary>
    /// GetTypesInPriorityOrder reads this attribute; without it, the type would be logged and
    /// sorted last.
    /// </summary>
    [ExternalPropertyAttribute(100)]
    public class RectangleLabelFrame : EventListLabelFrame
    {
        /// <summary>
        /// The other object must also be a RectangleLabelFrame before the shared attributes are
        /// compared, so from this side a rectangle never equals a frame of another type.
        /// </summary>
        public override bool Equals(object obj)
        {
            RectangleLabelFrame textFrame = obj as RectangleLabelFrame;
            if (textFrame == null)
            {
                return false;
            }
            return base.Equals(textFrame);
        }
        public override int GetHashCode()
        {
            // Mixes the runtime type into the base hash, so frames of different shapes with the
            // same colors usually hash differently.
            return HashHelper.GetHashCode(base.GetHashCode(), this.GetType().GetHashCode());
        }
    }
    [ExternalPropertyAttribute(130)]
    public class SquareLabelFrame : EventListLabelFrame
    {
        public override bool Equals(object obj)
        {
            SquareLabelFrame textFrame = obj as SquareLabelFrame;
            if (textFrame == null)
            {
                return false;
            }
            return base.Equals(textFrame);
        }
        public override int GetHashCode()
        {
            return HashHelper.GetHashCode(base.GetHashCode(), this.GetType().GetHashCode());
        }
    }
}

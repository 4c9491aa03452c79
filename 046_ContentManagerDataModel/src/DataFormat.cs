using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ContentManager.Util;

namespace ContentManager.DataModel
{
	/// <summary>
	/// <para>
	/// A data format instance is a specification describing the format of a data source.
	/// </para>
	/// <para>
	/// This is an abstract class; it cannot be instantiated.  This abstract class defines the
	/// interface all DataFormat object subclasses must implement.
	/// </para>
	/// These are all of the known direct subclasses of this type, in alphabetical order:
    ///
    /// <list type="bullet">
	/// <item><see cref="CsvDataFormat"/> (Comma, or Character, Separated Value)</item>
    /// <item><see cref="EspDataFormat"/></item>
    /// <item><see cref="ExcelDataFormat"/></item>
    /// <item><see cref="ExchangeCalendarDataFormat"/></item>
    /// <item><see cref="MapDataFormat"/></item>
    /// <item><see cref="RssDataFormat"/></item>
    /// <item><see cref="SqlDataFormat"/></item>
    /// <item><see cref="XmlDataFormat"/></item>
    /// </list>
	/// </summary>
    [XmlInclude(typeof(XmlDataFormat))]
    [XmlInclude(typeof(ExcelDataFormat))]
    [XmlInclude(typeof(ExchangeCalendarDataFormat))]
    [XmlInclude(typeof(MapDataFormat))]
    [XmlInclude(typeof(RssDataFormat))]
    [XmlInclude(typeof(CsvDataFormat))]
    [XmlInclude(typeof(SqlDataFormat))]
    [XmlInclude(typeof(DaylightDataFormat))]
    [XmlInclude(typeof(DelphiDataFormat))]
    [XmlInclude(typeof(EmsDataFormat))]
    [XmlInclude(typeof(EspDataFormat))]
    [XmlInclude(typeof(OperaDataFormat))]
    [XmlInclude(typeof(JsonDataFormat))]
   
    [Serializable]
	public abstract class DataFormat : BaseLevel
	{
        /// <summary>
        /// Overridden so that the name is not serialized.
        /// </summary>
        [XmlIgnore]
        public override string Name
        {
            get { return base.Name; }
            set { base.Name = value; }
        }

        /// <summary>
        /// Gets whether this type of data format requires a URL or connection string in order
        /// to be meaningful.
        /// </summary>
        public virtual bool RequiresUrl
        {
            // True unless a subclass overrides it; none of the formats shown here do.
            get { return true; }
        }

        /// <summary>
        /// Gets a list of types that happen to be subclasses of this class all listed in the proper
        /// order to be displayed to the user.
        /// </summary>
        /// <value>All currently known subtypes of this class in a <see cref="List"/>, sorted by
        /// the <see cref="ExternalPropertyAttribute.OrderPriority"/> value in each object's
        /// <see cref="ExternalPropertyAttribute"/>.</value>
        public static IList<Type> GetTypesInPriorityOrder()
        {
            var dataFormatType = typeof(DataFormat);
            // Finds subclasses by reflection in this assembly only, so a data format defined in
            // another assembly is never listed.
            var types = dataFormatType.Assembly.GetTypes().Where(type => type.IsSubclassOf(dataFormatType));
            IDictionary<Type, int> priorities = new Dictionary<Type, int>();
            var result = new List<Type>();

            foreach (var type in types)
            {
                result.Add(type);
                var attributes = type.GetCustomAttributes(true);
                var priorityFound = false;

                foreach (var attribute in attributes)
                {
                    var extProp = attribute as ExternalPropertyAttribute;
                    if (extProp != null)
                    {
                        // Only the first ExternalPropertyAttribute found is used for the priority.
                        priorities[type] = extProp.OrderPriority;
                        priorityFound = true;
                        break;
                    }
                }

                if (!priorityFound)
                {
                    Logging.Logger.Error("Internal error. External property attribute missing for type \"" + type + "\".");
                    // Types without the attribute are logged and sorted last rather than dropped.
                    priorities[type] = int.MaxValue;
                }
            }

            // Subtraction is safe here only while priorities are small; an int.MaxValue priority
            // minus a negative one would overflow and flip the order.
            result.Sort((type1, type2) => priorities[type1] - priorities[type2]);
            return result;
        }

        /// <summary>
        /// No-arg constructor for serialization only
        /// </summary>
        protected DataFormat()
        {
        }
	}
}

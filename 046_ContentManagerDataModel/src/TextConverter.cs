/*
 * Base for text converters, whose concrete subclasses are registered for XML serialization.
 * GetTypesInPriorityOrder uses reflection to find the subclasses in this assembly and orders them
 * by the OrderPriority of their ExternalProperty attribute. The IsSimple helpers test whether a
 * converter list holds exactly one converter of a given kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ZalvaTro.Base;

namespace ContentManager.DataModel
{
    [Serializable, XmlInclude(typeof(DateTextConverter)), XmlInclude(typeof(ImageTextConverter)),
     XmlInclude(typeof(HtmlTextConverter))]
    public abstract class TextConverter : BaseLevel
    {
        #region Overrides of DataItem

        [XmlIgnore]
        public override string Name
        {
            get => base.Name;
            set => base.Name = value;
        }

        [XmlIgnore]
        public override bool NameSpecified => false;

        #endregion

        public static IList<Type> GetTypesInPriorityOrder()
        {
            Type textConverterType = typeof(TextConverter);
            // IsSubclassOf also matches indirect and abstract subclasses, but only types defined
            // in this class's own assembly are searched.
            IEnumerable<Type> derivedTypes = textConverterType.Assembly.GetTypes()
                .Where(type => type.IsSubclassOf(textConverterType));

            IDictionary<Type, int> priorities = new Dictionary<Type, int>();
            List<Type> result = new List<Type>();

            foreach (Type type in derivedTypes)
            {
                result.Add(type);
                object[] attributes = type.GetCustomAttributes(true);
                bool foundAttribute = false;

                // The first ExternalPropertyAttribute found supplies the priority, and inherited
                // attributes are included in the search.
                foreach (object attribute in attributes)
                {
                    if (attribute is ExternalPropertyAttribute epa)
                    {
                        priorities[type] = epa.OrderPriority;
                        foundAttribute = true;
                        break;
                    }
                }

                if (!foundAttribute)
                {
                    Logging.Logger.Error($"Internal error. External property attribute missing for type \"{type}\".");
                    // Put at the end of the line.
                    priorities[type] = int.MaxValue;
                }
            }

            // Sorts by ascending priority: types with priorities 1, 3 and 2 come out in the order
            // 1, 2, 3.
            result.Sort((type1, type2) => priorities[type1] - priorities[type2]);

            return result;
        }

        /// <summary>
        /// Each helper is true only for a non-null sequence of exactly one converter of the named
        /// kind, subclasses of that kind included. Count walks the whole sequence.
        /// </summary>
        public static bool IsSimpleDateConverter(IEnumerable<TextConverter> converters) =>
            converters != null && converters.Count() == 1 && converters.First() is DateTextConverter;

        public static bool IsSimpleImageConverter(IEnumerable<TextConverter> converters) =>
            converters != null && converters.Count() == 1 && converters.First() is ImageTextConverter;

        public static bool IsSimpleHtmlConverter(IEnumerable<TextConverter> converters) =>
            converters != null && converters.Count() == 1 && converters.First() is HtmlTextConverter;
    }
}

/*
 * Groups one data slot's placeholder, name, value encoding and error mappings, all fixed when the
 * struct is built.
 */
using System.Collections.Generic;

namespace ZalvaTro.GenericMonitorControl
{
    public struct DataSlot
    {
        public string PlaceHolder { get; }
        public string Name { get; }
        public IValueEncoding ValuesEncoding { get; }
        /// <summary>
        /// The caller's list is stored as it is, so later changes to that list show here.
        /// </summary>
        public List<Mapping> ErrorMappings { get; }
        public DataSlot(string placeHolder, string name, IValueEncoding valuesEncoding, List<Mapping> errorMappings)
        {
            PlaceHolder = placeHolder;
            Name = name;
            ValuesEncoding = valuesEncoding;
            ErrorMappings = errorMappings;
        }
    }
}

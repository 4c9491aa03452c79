
namespace ContentManager.DataModel
{
    /// <summary>
    /// An XML data format instance is a specification describing the format of an
    /// ESPform/VDI XML source.
    /// </summary>
    [ExternalProperty(190)]
    public class EmsDataFormat : XmlDataFormat
    {
        /// <summary>
        /// The name of an node that contains all of the data for VDI XML ESPform
        /// </summary>
        public static readonly string VdiDataNodeName = "VDIData";

        /// <summary>
        /// The <see cref="XmlDataFormat.DataNodeName"/> value used for EMS data formats.
        /// </summary>
        public static readonly string DataNodeName = "Data";

        /// <summary>
        /// The <see cref="XmlDataFormat.XPath"/> value used for EMS data format.
        /// </summary>
        public static readonly string EmsXPath = "//" + DataNodeName;

        /// <summary>
        /// No-arg constructor.
        /// </summary>
        public EmsDataFormat() : base(EmsXPath)
        {
        }

        public override string ToString()
        {
        	return "EMS data";
        }

        public override bool Equals(object that)
        {
            // Equality by type alone; XPath is fixed and nothing else in this class varies.
            return that is EmsDataFormat;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// EMS data formats only have one XPath; setting has no effect, and getting always
        /// returns <see cref="EmsXPath"/>.
        /// </summary>
        public override string XPath
        {
            get { return EmsXPath; }
            // Writes are discarded so serialization or Assign can never change the fixed path.
            set { }
        }
    }
}

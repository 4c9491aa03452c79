/*
 * Query value that names a machine attribute rather than carrying text. Value() returns null and
 * IsStatic is false, so QueryParams writes only the parameter name. Name is its only state and
 * drives equality, hashing and ToString, which renders it as Machine[name].
 */
using System.Xml.Serialization;
using ZalvaTro.Base;

namespace ContentManager.DataModel
{
	public class DynamicUrlMachineAttribute : DynamicUrlValue
	{
        #region Construction

        public DynamicUrlMachineAttribute() : this(string.Empty) { }

        private string _name = string.Empty;

        public DynamicUrlMachineAttribute(string text)
        {
            this.Name = text;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Under the XmlSerializer Specified convention, returning true means Name is always
        /// serialized; XmlIgnore keeps this flag itself out of the XML.
        /// </summary>
        [XmlIgnore]
        public override bool NameSpecified => true;

        [ExternalProperty("property_name")]
        public override string Name
        {
            get => _name;
            // Null is ignored, keeping the previous name.
            set
            {
                if (value != null)
                    _name = value;
            }
        }

        #endregion

        #region DynamicUrlValue Members

        public override string Value()
        {
            return null;
        }

		public override bool IsStatic => false;

        public override void Assign(object source)
		{
            if (ReferenceEquals(this, source))
                return;

			base.Assign(source);
			this.Name = ((DynamicUrlMachineAttribute)source).Name;
		}

		public override bool Equals(object obj)
		{
			if (!(obj is DynamicUrlMachineAttribute)) return false;
			return (this.Name == ((DynamicUrlMachineAttribute)obj).Name);
		}

		public override int GetHashCode()
		{
            return HashHelper.GetDeterministicHashCode(this.Name);
		}

		public override string ToString()
		{
			return string.Format("Machine[{0}]", this.Name);
		}

		#endregion
	}
}

using ContentManager.Util;

namespace ContentManager.DataModel
{
	/// <summary>
	/// A CSV data format instance is a specification describing the format of a comma-separated
	/// file.
	/// </summary>
    [ExternalProperty(150)]
    public class CsvDataFormat : DataFormat
	{
	    /// <summary>
		/// Gets/sets separator.
		/// </summary>
        [ExternalProperty("property_separator")]
		public virtual char Separator
		{
            get { return _separator; }
            set { _separator = value; }
		}

		/// <summary>
		/// Gets/sets qualifier; used to denote, for example, "any value that contains the separator."
		/// </summary>
        [ExternalProperty("property_qualifier")]
		public virtual char Qualifier
		{
            get { return _qualifier; }
            set { _qualifier = value; }
		}

		/// <summary>
		/// Gets/sets whether qualifier is used.
		/// </summary>
        [ExternalProperty("property_useQualifier")]
		public virtual bool UseQualifier
		{
            get { return _useQualifier; }
            set { _useQualifier = value; }
		}

        /// <summary>
        /// Gets/sets whether escape is used.
        /// </summary>
        [ExternalProperty("property_useEscape")]
        public virtual bool UseEscape
        {
            get { return _useEscape; }
            set { _useEscape = value; }
        }

        /// <summary>
        /// Gets/sets the value that is to be used as the escape.
        /// </summary>
        [ExternalProperty("property_escape")]
        public virtual char Escape
        {
            get { return _escape; }
            set { _escape = value; }
        }

		/// <summary>
		/// Gets/sets whether a header row is present in the file.
		/// </summary>
        [ExternalProperty("property_hasHeaderRow")]
		public virtual bool HasHeaderRow
		{
			get { return _hasHeaderRow; }
			set { _hasHeaderRow = value; }
		}

		/// <summary>
		/// Returns a string representation of this instance.
		/// </summary>
		/// <returns>A short string representation of this instance.</returns>
		public override string ToString()
		{
			return "Separated text";
		}
				
		/// <summary>
		/// Determines whether this instance is equal to the other specified instance.
		/// </summary>
		/// <param name="that">The other object, to be compared to this object.</param>
		/// <returns>True if the data fields of <c>that</c> are equivalent to this object, 
		/// false if not.  False may be returned for a variety of reasons.  For example, the data 
		/// may be missing or incomplete.</returns>
		public override bool Equals(object that)
		{
			// Compares only the format fields; name and identity from the base class are not part
			// of equality.
			var result = false;
			var thatObj = that as CsvDataFormat;
			if (thatObj != null)
				result = Escape == thatObj.Escape
                         && UseEscape == thatObj.UseEscape
                         && Separator == thatObj.Separator
						 && Qualifier == thatObj.Qualifier 
						 && UseQualifier == thatObj.UseQualifier
						 && HasHeaderRow == thatObj.HasHeaderRow;

			return result;
		}

		/// <summary>
		/// Gets a hash code for this object.
		/// </summary>
		/// <returns>A hash code for use in collections and other optimizations.</returns>
		public override int GetHashCode()
		{
			// XOR of the same six fields used in Equals, so equal instances hash alike; equal
			// fields can cancel, for example two equal booleans.
			return Separator.GetHashCode() 
				^ Qualifier.GetHashCode() 
				^ UseQualifier.GetHashCode() 
				^ HasHeaderRow.GetHashCode()
                ^ UseEscape.GetHashCode()
                ^ Escape.GetHashCode();
		}

		/// <summary>
		/// Assigns the source CSV file format information assigned into this object's fields.
		/// This is not the same thing as "assignment", which is normally content getting copied
		/// from one source to another, and which does not use this method, but creates a new
		/// instance of the class and replaces all of the content (and <see
		/// cref="UniqueId">unique ID</see>) with the copy.
		/// </summary>
		/// <param name="source">The object whose attributes are to be copied into this object's 
		/// fields.</param>
		public override void Assign(object source)
		{
			// Assigning an object to itself is skipped; a source that is not a CsvDataFormat
			// throws on the cast.
			if (this != source)
			{
				base.Assign(source);
				var src = (CsvDataFormat) source;
                Escape = src.Escape;
                UseEscape = src.UseEscape;
				Separator = src.Separator;
				Qualifier = src.Qualifier;
				UseQualifier = src.UseQualifier;
				HasHeaderRow = src.HasHeaderRow;
			}
        }

	    /// <summary>
		/// The separator to use
		/// </summary>
		private char _separator = ',';

		/// <summary>
		/// The qualifier
		/// </summary>
		private char _qualifier = '"';

		/// <summary>
		/// Whether to use qualifier or not.
		/// </summary>
		private bool _useQualifier = true;

        /// <summary>
        /// Whether to use escape or not.
        /// </summary>
        private bool _useEscape = true;

        /// <summary>
        /// The escape character.
        /// </summary>
        private char _escape = '"';

		/// <summary>
		/// Whether a header row is present or not.
		/// </summary>
		private bool _hasHeaderRow = true;		
	}
}

using System;

namespace ContentManager.DataModel
{
    /// <summary>
    /// An Excel data format instance is a specification describing the format of an Excel 
    /// spreadsheet.
    /// </summary>
    [ExternalProperty(110)]
    public class ExcelDataFormat : DataFormat
    {
        private bool _hasHeaderRow = true;

        /// <summary>
        /// Worksheet Name property cannot be null, defaults to empty string. If empty string, assume sheet1
        /// </summary>
   	    private string _worksheetName = string.Empty;

        /// <summary>
        /// Construct object with a specific worksheet name
        /// </summary>
        /// <param name="worksheetName">worksheetName is optional, default is empty</param>
	    public ExcelDataFormat(string worksheetName)
        {
            // The value is stored as given, so passing null here leaves WorksheetName null, which
            // GetHashCode then dereferences.
            _worksheetName = worksheetName;
        }

        /// <summary>
        /// Construct with default constructor
        /// </summary>
        public ExcelDataFormat() : this(string.Empty)
        {     
        }

        /// <summary>
        /// Gets/sets worksheet name.
        /// </summary>
        [ExternalProperty("property_worksheetName")]
        public virtual string WorksheetName
        {
            get { return _worksheetName; }
            set { _worksheetName = value; }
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
            var output = "Excel spreadsheet";
            // An empty name means the default first sheet, so no sheet name is appended.
            if (!String.IsNullOrEmpty(WorksheetName))
                output += ": " + WorksheetName;
            return output;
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
            var result = false;
            var thatObj = that as ExcelDataFormat;
            if (thatObj != null)
                result = WorksheetName == thatObj.WorksheetName && HasHeaderRow == thatObj.HasHeaderRow;
            return result;
        }

        /// <summary>
        /// Gets a hash code for this object.
        /// </summary>
        /// <returns>A hash code for use in collections and other optimizations.</returns>
        public override int GetHashCode()
        {
            // Uses the same two fields as Equals.
            return WorksheetName.GetHashCode() ^ HasHeaderRow.GetHashCode();
        }

        /// <summary>
        /// Assigns the source Excel file format information assigned into this object's fields.
        /// This is not the same thing as "assignment", which is normally content getting copied
        /// from one source to another, and which does not use this method, but creates a new
        /// instance of the class and replaces all of the content (and <see
        /// cref="UniqueId">unique ID</see>) with the copy.
        /// </summary>
        /// <param name="source">The object whose attributes are to be copied into this object's 
        /// fields.</param>
        public override void Assign(object source)
        {
            // Unlike the CSV format there is no self check and no cast; a source of another type
            // only gets the base fields copied.
            base.Assign(source);

            if (source != null)
            {
                var sourceAsExcelFormat = source as ExcelDataFormat;
                if (sourceAsExcelFormat != null)
                {
                    WorksheetName = sourceAsExcelFormat.WorksheetName;
                    HasHeaderRow = sourceAsExcelFormat.HasHeaderRow;
                }
            }
        }
    }
}

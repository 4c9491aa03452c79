/*
 * Records when a report was generated and the start and end of the period it covers. The three
 * DateTime values are written as child elements. Nothing checks that the start comes before the
 * end, and unset values read as DateTime.MinValue.
 */
using System;
using System.Xml.Serialization;

namespace ZALVATRO.ContentManagerShared.Audit.Report
{
    [Serializable]
    public class SelectionCriteria
    {
        protected DateTime _dateGenerated;
        protected DateTime _reportStartDate;
        protected DateTime _reportEndDate;

        #region SelectionCriteria Member

        public DateTime DateGenerated
        {
            get { return _dateGenerated; }
            set { _dateGenerated = value; }
        }

        public DateTime ReportStartDate
        {
            get { return _reportStartDate; }
            set { _reportStartDate = value; }
        }

        public DateTime ReportEndDate
        {
            get { return _reportEndDate; }
            set { _reportEndDate = value; }
        }

        #endregion

    }
}

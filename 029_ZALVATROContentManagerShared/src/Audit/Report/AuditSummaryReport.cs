/*
 * Ties one report run together: the selection dates, the company tree of advertisers, campaigns
 * and content, and a lookup of content by Guid. The lookup is XmlIgnore because XmlSerializer
 * cannot write a Dictionary, so it lives only in memory.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ZALVATRO.ContentManagerShared.Audit.Report
{
    [Serializable]
    public class AuditSummaryReport
    {
        protected SelectionCriteria _selectionCriteria = null;
        protected Company _company = null;
        protected Dictionary<Guid, Content> _activeContent = null;

        #region AuditSummaryReport Member
        public SelectionCriteria Selections
        {
            get { return _selectionCriteria; }
            set { _selectionCriteria = value; }
        }

        public Company Company
        {
            get { return _company; }
            set { _company = value; }
        }

        [XmlIgnore]
        public virtual Dictionary<Guid, Content> ActiveContent
        {
            get { return _activeContent; }
            set { _activeContent = value; }
        }
        #endregion

    }
}

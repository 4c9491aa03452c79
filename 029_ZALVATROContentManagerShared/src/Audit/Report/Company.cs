/*
 * Describes the company the report belongs to: an identifier, a postal address of up to three
 * street lines, phone and fax numbers, and the advertisers listed under it. It is the top of the
 * Company, Advertiser, Campaign and Content tree that AuditSummaryReport holds, and like those
 * classes it only stores values. UniqueId is a string here, while the other report classes use
 * Guid identifiers.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ZALVATRO.ContentManagerShared.Audit.Report
{
    [Serializable]
    public class Company
    {
        protected string _uniqueId = null;
        protected string _name = null;
        protected string _street1 = null;
        protected string _street2 = null;
        protected string _street3 = null;
        protected string _city = null;
        protected string _state = null;
        protected string _zip = null;
        protected string _phone = null;
        protected string _fax = null;
        protected List<Advertiser> _advertisers = null;

        #region Company Members

        public virtual string UniqueId
        {
            get { return _uniqueId; }
            set { _uniqueId = value; }
        }


        /// <summary>
        /// A bare XmlElement keeps the default element name Name, so the output is the same as for
        /// an unmarked property.
        /// </summary>
        [XmlElement]
        public virtual string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public virtual string Street1
        {
            get { return _street1; }
            set { _street1 = value; }
        }

        public virtual string Street2
        {
            get { return _street2; }
            set { _street2 = value; }
        }

        public virtual string Street3
        {
            get { return _street3; }
            set { _street3 = value; }
        }

        public virtual string City
        {
            get { return _city; }
            set { _city = value; }
        }

        public virtual string State
        {
            get { return _state; }
            set { _state = value; }
        }

        /// <summary>
        /// The property names ZIP and FAX are used as XML element names exactly as written.
        /// </summary>
        public virtual string ZIP
        {
            get { return _zip; }
            set { _zip = value; }
        }

        public virtual string Phone
        {
            get { return _phone; }
            set { _phone = value; }
        }

        [XmlElement]
        public virtual string FAX
        {
            get { return _fax; }
            set { _fax = value; }
        }

        /// <summary>
        /// Null until assigned; it is written as an Advertisers element with one child element for
        /// each advertiser.
        /// </summary>
        [XmlArray("Advertisers")]
        public virtual List<Advertiser> Advertisers
        {
            get { return _advertisers; }
            set { _advertisers = value; }
        }

        #endregion

    }
}

using System;
using ContentManager.DataModel;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;

namespace ZalvaTro.ContentPlayerShared.DeploymentManagement
{
    /// <summary>
    /// Conditions that decide whether a dynamically activated channel plays: a value fetched from
    /// Url and selected by XPath is compared against ActivationValue using Operator. The HTTP
    /// validators allow conditional refetching.
    /// </summary>
    [Serializable()]
    public class DynamicActivationData
    {
        private DynamicUrl _url;
        private string _xPath;
        private EventListFilterOperator _operator;
        private string _activationValue;
        private string _returnedValue;
        /// <summary>
        /// Defaults to true, so data with no Implies value means "active when the rule matches".
        /// </summary>
        private bool _implies = true;

        /// <summary>
        /// Creates an empty dynamic activation dat.
        /// </summary>
        public DynamicActivationData()
        {
            PlayerContext = new BasicContext();
        }

        /// <summary>
        /// Creates a dynamic activation data from a given channel.
        /// </summary>
        public DynamicActivationData(Channel channel)
        {
            PlayerContext = new BasicContext(channel, (IDataLookupHelper)null);

            Implies = channel.ActivationImplies;
            Url = channel.ActivationUrl;
            XPath = channel.ActivationXPath;
            ActivationValue = channel.ActivationValue;
            Operator = channel.ActivationOperator;
        }

        /// <summary>
        /// True if the returned value satisfies the activation rule.
        /// </summary>
        public bool ComparisonResult()
        {
            return LiveDataEvaluator.EventListFilterRuleResult(ReturnedValue, Operator, ActivationValue, PlayerContext);
        }

        /// <summary>
        /// If the Implies flag is false, InverseActive is returned. Otherwise, Active is returned.
        /// </summary>
        public bool IsActive()
        {
            // Works as XOR with Implies inverted. For example, a match with Implies false gives
            // inactive, and no match with Implies false gives active.
            return ComparisonResult()
                ? Implies
                : !Implies;
        }

        /// <summary>
        /// If this data should work as "if the key returns the specified value then active, otherwise inactive" this should be true.
        /// If instead it should work as "if the key returns the specified value, inactive, otherwise active" this should be false.
        /// </summary>
        public virtual bool Implies
        {
            get => _implies;
            set => _implies = value;
        }

        /// <summary>
        /// Not public, so XmlSerializer skips it. A deserialized instance keeps the BasicContext
        /// from the parameterless constructor.
        /// </summary>
        private IPlayerContext PlayerContext { get; set; }

        public virtual DynamicUrl Url
        {
            get => _url;
            set => _url = value;
        }

        public virtual string XPath
        {
            get => _xPath;
            set => _xPath = value;
        }

        public virtual EventListFilterOperator Operator
        {
            get => _operator;
            set => _operator = value;
        }

        public virtual string ActivationValue
        {
            get => _activationValue;
            set => _activationValue = value;
        }

        public virtual string ReturnedValue
        {
            get => _returnedValue;
            set => _returnedValue = value;
        }

        /// <summary>
        /// The HTTP header value LastModified. Used for HTTP Not Modified checks for conditional dowloading.
        /// </summary>
        public DateTime? LastModifiedDate { get; set; }

        /// <summary>
        /// The HTTP header value ETag. Used for HTTP Not Modified checks for conditional dowloading.
        /// </summary>
        public string ETag { get; set; }

        public override bool Equals(object obj)
        {
            // Equals also compares LastModifiedDate and ETag. Matches compares only the activation
            // rule and its last returned value.
            if (!(obj is DynamicActivationData))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            DynamicActivationData d = (DynamicActivationData)obj;
            return Matches(d) && LastModifiedDate == d.LastModifiedDate && ETag == d.ETag; 
        }

        public bool Matches(object obj)
        {
            if (!(obj is DynamicActivationData))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            DynamicActivationData d = (DynamicActivationData)obj;
            bool isEqual =
                ActivationValue == d.ActivationValue
                && Implies == d.Implies
                && Operator == d.Operator
                && ReturnedValue == d.ReturnedValue
                && XPath == d.XPath;
            if (isEqual)
            {
                // A null Url equals only another null Url. Otherwise Url.Equals decides.
                if (Url == null && d.Url == null)
                {
                    isEqual = true;
                }
                else if (Url != null && d.Url != null)
                {
                    isEqual = Url.Equals(d.Url);
                }
                else
                {
                    isEqual = false;
                }
            }
            return isEqual;
        }

        /// <summary>
        /// Combines the fields with bitwise OR. Any field that Equals compares can only add bits,
        /// so equal objects get equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 0;
            if (ActivationValue != null)
            {
                hashCode |= ActivationValue.GetHashCode();
            }
            hashCode |= Implies.GetHashCode();
            hashCode |= Operator.GetHashCode();
            if (ReturnedValue != null)
            {
                hashCode |= ReturnedValue.GetHashCode();
            }
            if (XPath != null)
            {
                hashCode |= XPath.GetHashCode();
            }
            if (Url != null)
            {
                hashCode |= Url.GetHashCode();
            }
            if (ETag != null)
            {
                hashCode |= ETag.GetHashCode();
            }
            if (LastModifiedDate != null)
            {
                hashCode |= LastModifiedDate.GetHashCode();
            }
            return hashCode;
        }
    }
}

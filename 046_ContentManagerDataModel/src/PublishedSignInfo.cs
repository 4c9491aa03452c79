/*
 * Holds a published record's state as change-tracked properties: a company id, company, channel
 * and global version numbers, the last audit entry id and a deployment XML string. Each setter
 * passes the new value and a name string to the base class's ProcessChange. Assign copies the base
 * state first and then all six values from another instance. A second, serializable class carries
 * only a content-type string.
 */
using System;

namespace ContentManager.DataModel
{
	public class PublishedSignInfo : ExternallyReferencedLevel
	{
		public override void Assign(Object source)
		{
			if (this != source)
			{
				// The base state is copied before the subclass values; the cast below requires the
				// source to be a PublishedSignInfo and throws InvalidCastException otherwise.
				base.Assign(source);
				PublishedSignInfo psi = (PublishedSignInfo)source;
				ChannelVersionNumber = psi.ChannelVersionNumber;
				CompanyId = psi.CompanyId;
				CompanyVersionNumber = psi.CompanyVersionNumber;
				DeploymentXml = psi.DeploymentXml;
				GlobalVersionNumber = psi.GlobalVersionNumber;
				LastAuditEntryId = psi.LastAuditEntryId;
			}
		}

		public virtual Guid CompanyId
		{
			get
			{
				return _companyId;
			}
			set
			{
				ProcessChange(ref _companyId, value, "CompanyId");
			}
		}

		public virtual long CompanyVersionNumber
		{
			get
			{
				return _companyVersionNumber;
			}
			set
			{
				ProcessChange(ref _companyVersionNumber, value, "CompanyVersionInfo");
			}
		}

		public virtual long ChannelVersionNumber
		{
			get
			{
				return _channelVersionNumber;
			}
			set
			{
				ProcessChange(ref _channelVersionNumber, value, "ChannelVersionInfo");
			}
		}

		public virtual long GlobalVersionNumber
		{
			get
			{
				return _globalVersionNumber;
			}
			set
			{
				ProcessChange(ref _globalVersionNumber, value, "GlobalVersionInfo");
			}
		}

		public virtual long LastAuditEntryId
		{
			get
			{
				return _lastAuditEntryId;
			}
			set
			{
				ProcessChange(ref _lastAuditEntryId, value, "LastAuditEntryId");
			}
		}

		public virtual string DeploymentXml
		{
			get
			{
				return _deploymentXml;
			}
			set
			{
				ProcessChange(ref _deploymentXml, value, "DeploymentXml");
			}
		}

		private Guid _companyId;
		private long _companyVersionNumber;
		private long _channelVersionNumber;
		private long _globalVersionNumber;
		private long _lastAuditEntryId;
		private string _deploymentXml;
	}

	[Serializable]
	public class SignageStatusUnsupportedContent
	{
		private string _contentType;

		public SignageStatusUnsupportedContent() {}
		public SignageStatusUnsupportedContent(string contentType)
		{
			_contentType = contentType;
		}

		public virtual string ContentType
		{
			get
			{
				return _contentType;
			}
			set
			{
				_contentType = value;
			}
		}
	}
}

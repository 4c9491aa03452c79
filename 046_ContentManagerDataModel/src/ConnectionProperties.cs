/*
 * Base class for server connection settings: host, user, port and a password. The password is kept
 * in clear text in memory but is serialized only in encrypted form, through ExtendedProperties.
 * Equality, hashing and Assign cover these four values. SmtpConnectionProperties adds a
 * secure-connection flag and a sender address, sets the port to 25 by default, and offers a basic
 * validity check.
 */
namespace ContentManager.DataModel
{
	using ZalvaTro.Base;
	using ContentManager.DataModel.Security;
	using static Logging;
	using System;
	using System.Text.RegularExpressions;
	using System.Xml.Serialization;

	public abstract class ConnectionPropertiesBase : BaseLevel
	{
		#region fields
		/// <summary>
		/// Key passed to CryptDeprecated for both encrypting and decrypting; if it changed, stored
		/// values would no longer decrypt to the same password.
		/// </summary>
		const string susageP = @"susageP";
		private string _hostname = String.Empty;
		private string _username = String.Empty;
		private string _password = String.Empty;
		private int _port;
		#endregion

		#region construction
		protected ConnectionPropertiesBase() : base() { }
		#endregion

		#region properties
		/// <summary>
		/// Overridden only to keep Name out of the XML.
		/// </summary>
		[XmlIgnore]
		public override string Name { get { return base.Name; } set { base.Name = value; } }

		[ExternalProperty("property_server")]
		public virtual string Hostname
		{
			get { return _hostname; }
			// Null becomes empty and surrounding whitespace is trimmed; the same applies to
			// Username.
			set { _hostname = value == null ? String.Empty : value.Trim(); }
		}

		[ExternalProperty("property_userName")]
		public virtual string Username
		{
			get { return _username; }
			set { _username = value == null ? String.Empty : value.Trim(); }
		}

		/// <summary>
		/// Excluded from XML; the password is persisted only through ExtendedProperties.
		/// </summary>
		[XmlIgnore]
		[ExternalProperty("property_password", ExternalPropertyAttribute.TabType.General, false, 100,"",false,true,false)]
		public virtual string Password
		{
			get { return _password; }
			// Unlike host and user, the password is not trimmed, so spaces are kept.
			set { _password = value ?? String.Empty; }
		}
		/// <summary>
		/// An empty password serializes as an empty string. On read, a value that fails to decrypt
		/// is logged and leaves the password empty instead of throwing.
		/// </summary>
		public virtual string ExtendedProperties
		{
			get
			{
				if (!String.IsNullOrEmpty(_password))
					return CryptDeprecated.Encrypt(_password, susageP);
				return string.Empty;
			}
			set
			{
				if (String.IsNullOrEmpty(value))
				{
					_password = string.Empty;
					return;
				}
				try
				{
					_password = CryptDeprecated.Decrypt(value, susageP);
				}
				catch (Exception ex)
				{
					Logger.Info("Could not decrypt password.", ex);
					_password = string.Empty;
				}
			}
		}

		[ExternalProperty("property_port")]
		public virtual int Port
		{
			get { return _port; }
			set { _port = value; }
		}

		#endregion

		public override bool Equals(object obj)
		{
			var other = obj as ConnectionPropertiesBase;
			if (other == null) return false;
			if (ReferenceEquals(this, obj))
				return true;
			// Compares the clear-text passwords, so two objects are equal even if their encrypted
			// forms differ.
			return Hostname == other.Hostname && Username == other.Username && Port == other.Port && Password == other.Password;
		}

		public override int GetHashCode()
		{
			return HashHelper.GetHashCode(Hostname, Username, Port, Password);
		}

		/// <summary>
		/// Copies through the setters, so trimming and null handling apply again.
		/// </summary>
		public override void Assign(object source)
		{
			if (ReferenceEquals(this, source))
				return;
			base.Assign(source);
			var src = (ConnectionPropertiesBase)source;
			Hostname = src.Hostname;
			Password = src.Password;
			Port = src.Port;
			Username = src.Username;
		}
	}

	[Serializable]
	public class SmtpConnectionProperties : ConnectionPropertiesBase
	{
		#region fields
		private bool _useSecureConnection;
		private string _sourceEmailAddress;
		#endregion

		#region construction
		public SmtpConnectionProperties() : base()
		{
			// 25 is the standard SMTP port.
			Port = 25;
		}
		#endregion

		#region properties

		public virtual bool UseSecureConnection
		{
			get { return _useSecureConnection; }
			set { _useSecureConnection = value; }
		}

		public virtual string SourceEmailAddress
		{
			get { return _sourceEmailAddress; }
			set { _sourceEmailAddress = value; }
		}
		#endregion

		/// <summary>
		/// Needs a non-null object, a non-blank host and a sender address that passes
		/// IsValidEmailAddress.
		/// </summary>
		public static bool IsValid(SmtpConnectionProperties props)
		{
			return props != null
				&& !String.IsNullOrWhiteSpace(props.Hostname)
				&& !String.IsNullOrWhiteSpace(props.SourceEmailAddress)
				&& IsValidEmailAddress(props.SourceEmailAddress);
		}

		public static bool IsValidEmailAddress(string address)
		{
			return Regex.IsMatch(address, @"\S+@\S+\.\S+");
		}

		public override bool Equals(object obj)
		{
			var other = obj as SmtpConnectionProperties;
			if (other == null) return false;
			if (ReferenceEquals(this, obj))
				return true;
			// base.Equals already compares host, user, port and password; only the SMTP fields are
			// added here.
			return base.Equals(obj) && UseSecureConnection == other.UseSecureConnection
				&& SourceEmailAddress == other.SourceEmailAddress;
		}

		public override int GetHashCode()
		{
			return HashHelper.GetHashCode(base.GetHashCode(), UseSecureConnection, SourceEmailAddress);
		}

		public override void Assign(object source)
		{
			if (ReferenceEquals(this, source))
				return;
			base.Assign(source);
			var src = (SmtpConnectionProperties)source;
			UseSecureConnection = src.UseSecureConnection;
			SourceEmailAddress = src.SourceEmailAddress;
		}
	}
}

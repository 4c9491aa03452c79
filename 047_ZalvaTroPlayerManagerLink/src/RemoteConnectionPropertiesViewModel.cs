using CommunityToolkit.Mvvm.Messaging;
using ContentManager.DataModel;
using ZalvaTro.UtilWpf.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;

namespace ZalvaTro.PlayerManagerLink
{
    /// <summary>
    /// Provides access to settings used to connect to a remote system, such as an FTP server.
    /// </summary>
    public class RemoteConnectionPropertiesViewModel : ConfigurationViewModel
    {
        private readonly ObservableCollection<Protocol> _availableProtocols;

        public RemoteConnectionPropertiesViewModel()
        {
            _availableProtocols = new ObservableCollection<Protocol>
            {
                Protocol.Http,
                Protocol.Ftp,
                Protocol.Unc,
            };

            // The first available protocol becomes the starting selection. Setting it also sets
            // the port and the enabled flags, and marks the instance dirty.
            CoerceSelectedProtocol(_availableProtocols.First());
        }

        /// <summary>
        /// Formats a value so that it can be used as a deployment ID.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="allowPctCharacter">A value indicating whether the pct sign should be allowed.</param>
        public static string ScrubDeploymentId(string value, bool allowPctCharacter = false)
        {
            // Null input gives an empty string instead of throwing.
            if (value == null)
                return string.Empty;

            StringBuilder builder = new(value.Length);

            foreach (var c in value)
            {
                // Keeps only ASCII letters, digits, '-', '_' and optionally '%', then uppercases
                // them. For example "ab c!1" becomes "ABC1".
                if (c is >= 'a' and <= 'z') { }
                else if (c is >= 'A' and <= 'Z') { }
                else if (c is >= '0' and <= '9') { }
                else if (c is '-' or '_') { }
                else if (allowPctCharacter && c == '%') { }
                else
                    continue;

                _ = builder.Append(char.ToUpper(c));
            }

            return builder.ToString();
        }

        /// <value>The available protocols.</value>
        public ObservableCollection<Protocol> AvailableProtocols
        {
            get
            {
                return _availableProtocols;
            }
        }

        /// <param name="value">The value.</param>
        /// <exception cref="System.ArgumentNullException">value</exception>
        /// <exception cref="System.ArgumentException">value must have at least one item</exception>
        public void SetAvailableProtocols(params Protocol[] value)
        {
            if (value is null)
                throw new ArgumentNullException(nameof(value));
            // An empty list is rejected because a selected protocol must always exist.
            if (!value.Any())
                throw new ArgumentException("value must have at least one item");

            Protocol oldSelection = SelectedProtocol;
            _availableProtocols.Clear();
            foreach (Protocol item in value)
            {
                _availableProtocols.Add(item);
            }

            // The previous selection is kept if it is still offered, otherwise the first item is
            // chosen. A retained selection skips the reset because the setter ignores unchanged
            // values.
            SelectedProtocol = _availableProtocols.Contains(oldSelection) ? oldSelection : _availableProtocols.First();
        }

        /// <summary>Encapsulates the name of the <see cref="IsReadOnly" /> property. This field is constant.</summary>
        public const string IsReadOnlyPropertyName = "IsReadOnly";

        private bool _isReadOnly;

        /// <summary>
        /// Gets or sets a value indicating whether the provided FTP settings are read-only.
        /// </summary>
        /// <value>The is read only.</value>
        public bool IsReadOnly
        {
            get
            {
                return _isReadOnly;
            }
            set
            {
                if (_isReadOnly != value)
                {
                    _isReadOnly = value;
                    OnPropertyChanged(IsReadOnlyPropertyName);
                    // IsEditable is derived, so it has to be raised with IsReadOnly.
                    OnPropertyChanged(IsEditablePropertyName);
                }
            }
        }

        /// <summary>Encapsulates the name of the <see cref="IsEditable" /> property. This field is constant.</summary>
        public const string IsEditablePropertyName = "IsEditable";

        /// <summary>
        /// Gets a value indicating whether FTP settings are editable.
        /// </summary>
        /// <seealso cref="IsReadOnly"/>
        /// <value>The is editable.</value>
        public bool IsEditable
        {
            get
            {
                return !IsReadOnly;
            }
        }

        /// <summary>Encapsulates the name of the <see cref="IsCloseButtonVisible" /> property. This field is constant.</summary>
        public const string IsCloseButtonVisiblePropertyName = "IsCloseButtonVisible";

        private bool _isCloseButtonVisible;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is for hiding the close button.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is close button visible; otherwise, <c>false</c>.
        /// </value>
        public bool IsCloseButtonVisible
        {
            get
            {
                return _isCloseButtonVisible;
            }

            set
            {
                _ = SetProperty(ref _isCloseButtonVisible, value);
            }
        }

        /// <summary>Encapsulates the name of the <see cref="SelectedProtocol" /> property. This field is constant.</summary>
        public const string SelectedProtocolPropertyName = "SelectedProtocol";

        private Protocol _selectedProtocol;

        /// <summary>
        /// Gets or sets the selected protocol.
        /// </summary>
        /// <value>The selected protocol.</value>
        public Protocol SelectedProtocol
        {
            get
            {
                return _selectedProtocol;
            }

            set
            {
                // Reselecting the same protocol does nothing, so the port and other fields are not
                // reset.
                if (value != _selectedProtocol)
                    CoerceSelectedProtocol(value);
            }
        }

        /// <summary>Encapsulates the name of the <see cref="SelectedProtocolDescription" /> property. This field is constant.</summary>
        public const string SelectedProtocolDescriptionPropertyName = "SelectedProtocolDescription";

        /// <summary>Enforces logic that ensures the <see cref="SelectedProtocol"/> value is valid
        /// and consistent with associated property values.
        /// </summary>
        private void CoerceSelectedProtocol(Protocol value)
        {
            // The field is stored first, because every enabled flag below reads SelectedProtocol.
            _selectedProtocol = value;

            OnPropertyChanged(SelectedProtocolPropertyName);
            OnPropertyChanged(SelectedProtocolDescriptionPropertyName);

            // Switching protocol always overwrites the port with that protocol's default, even if
            // the user had set a custom port.
            Port = DefaultPortForProtocol(SelectedProtocol);

            // Fields that do not apply to the new protocol are cleared, so no leftover values go
            // out in ConnectionProperties.
            if (!IsPathEditable)
                Path = string.Empty;

            if (!IsHostnameEnabled)
                Hostname = string.Empty;

            if (!IsUserNameEnabled)
                Username = string.Empty;

            if (!IsPasswordEnabled)
                Password = string.Empty;

            OnPropertyChanged(IsHostnameEnabledPropertyName);
            OnPropertyChanged(IsPortEnabledPropertyName);
            OnPropertyChanged(IsPathEnabledPropertyName);
            OnPropertyChanged(IsCloudSelectedPropertyName);
            OnPropertyChanged(IsUserNameEnabledPropertyName);
            OnPropertyChanged(IsPasswordEnabledPropertyName);

            // Even the initial selection in the constructor marks the instance dirty.
            MarkDirty();
            UpdateIsValid();
        }

        private static int DefaultPortForProtocol(Protocol protocol)
        {
            // Protocols not listed here, including Cloud, get port 0.
            int port = 0;
            switch (protocol)
            {
                case Protocol.Http:
                    port = 80;
                    break;
                case Protocol.Unc:
                    port = 445;
                    break;
                case Protocol.WebDav:
                    port = 80;
                    break;
                case Protocol.Amazon:
                    port = 443;
                    break;
                case Protocol.Sftp:
                    port = 22;
                    break;
                case Protocol.Ftp:
                    port = 21;
                    break;
            }

            return port;
        }

        /// <summary>
        /// Gets or sets a string describing the selected protocol.
        /// </summary>
        /// <value>The selected protocol description.</value>
        public string SelectedProtocolDescription
        {
            get
            {
                return ContentManager.DataModel.ProtocolConverter.ProtocolToString(SelectedProtocol);
            }

            set
            {
                SelectedProtocol = ContentManager.DataModel.ProtocolConverter.StringToProtocol(value);
            }
        }

        /// <summary>
        /// Ensures the <see cref="ConfigurationViewModel.IsValid"/> property
        /// value is up-to-date with respect to other properties.
        /// </summary>
        private void UpdateIsValid()
        {
            // Validation rules are delegated to SftpConnectionProperties. The message reports only
            // the first failure, checked in the order hostname, username, path.
            var validity = SftpConnectionProperties.Validate(
                SelectedProtocol,
                Username,
                Hostname,
                Path);

            string? errorMessage;
            if (!validity.IsHostnameValid)
                errorMessage = "Hostname required.";
            else if (!validity.IsUsernameValid)
                errorMessage = "Username required.";
            else if (!validity.IsPathValid)
                errorMessage = "Path required.";
            else
                errorMessage = null;

            IsHostnameValid = validity.IsHostnameValid;
            IsUsernameValid = validity.IsUsernameValid;
            IsPathValid = validity.IsPathValid;
            IsValid = validity.IsValid;
            ErrorMessage = errorMessage;
        }

        private bool _isHostnameValid = true;

        /// <summary>
        /// Gets or sets a value indicating whether the <see cref="Hostname"/> property value is valid.
        /// </summary>
        /// <value><c>true</c> if hostname is valid; otherwise, <c>false</c>.</value>
        public bool IsHostnameValid
        {
            get
            {
                return _isHostnameValid;
            }
            set
            {
                _ = SetProperty(ref _isHostnameValid, value);
            }
        }

        private bool _isUsernameValid = true;

        /// <summary>
        /// Gets or sets a value indicating whether the <see cref="Username"/> property value is valid.
        /// </summary>
        /// <value><c>true</c> if username is valid; otherwise, <c>false</c>.</value>
        public bool IsUsernameValid
        {
            get
            {
                return _isUsernameValid;
            }
            set
            {
                _ = SetProperty(ref _isUsernameValid, value);
            }
        }

        private bool _isPathValid = true;

        /// <summary>
        /// Gets or sets a value indicating whether the <see cref="Path"/> property value is valid.
        /// </summary>
        /// <value><c>true</c> if path is valid; otherwise, <c>false</c>.</value>
        public bool IsPathValid
        {
            get
            {
                return _isPathValid;
            }
            set
            {
                _ = SetProperty(ref _isPathValid, value);
            }
        }

        /// <summary>Encapsulates the name of the <see cref="Hostname" /> property. This field is constant.</summary>
        public const string HostnamePropertyName = "Hostname";

        private string? _hostname = string.Empty;

        /// <summary>
        /// Gets or sets the destination server hostname.
        /// </summary>
        /// <value>The hostname.</value>
        public string? Hostname
        {
            get
            {
                return _hostname;
            }
            set
            {
                if (_hostname != value)
                {
                    _hostname = value;
                    OnPropertyChanged(HostnamePropertyName);
                    MarkDirty();
                    UpdateIsValid();
                }
            }
        }

        /// <summary>Encapsulates the name of the <see cref="Username" /> property. This field is constant.</summary>
        public const string UsernamePropertyName = "Username";

        private string? _username = string.Empty;

        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        /// <value>The username.</value>
        public string? Username
        {
            get
            {
                return _username;
            }
            set
            {
                if (_username != value)
                {
                    _username = value;
                    OnPropertyChanged(UsernamePropertyName);
                    MarkDirty();
                    UpdateIsValid();
                }
            }
        }

        /// <summary>Encapsulates the name of the <see cref="Password" /> property. This field is constant.</summary>
        public const string PasswordPropertyName = "Password";

        private string? _password = string.Empty;

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>The password.</value>
        public string? Password
        {
            get
            {
                return _password;
            }
            set
            {
                if (_password != value)
                {
                    _password = value;
                    OnPropertyChanged(PasswordPropertyName);
                    // Password changes do not trigger revalidation, so they never affect IsValid.
                    MarkDirty();
                }
            }
        }

        /// <summary>Encapsulates the name of the <see cref="Path" /> property. This field is constant.</summary>
        public const string PathPropertyName = "Path";

        private string? _path = string.Empty;

        /// <summary>
        /// Gets or sets the file path where the deployment is to be placed on the FTP server.
        /// </summary>
        /// <value>The path.</value>
        public string? Path
        {
            get
            {
                return _path;
            }
            set
            {
                if (_path != value)
                {
                    _path = value;
                    OnPropertyChanged(PathPropertyName);
                    MarkDirty();
                    UpdateIsValid();
                }
            }
        }

        /// <summary>
        /// Gets/Sets the cloudpath id. This should be a GUID assigned by the cloud service
        /// for the distribution id.
        /// </summary>
        public string? CloudPathId { get; set; }

        private int _port;

        /// <summary>
        /// Gets or sets the port.
        /// </summary>
        /// <value>The port.</value>
        public int Port
        {
            get
            {
                return _port;
            }

            set
            {
                if (_port != value)
                {
                    _port = value;
                    OnPropertyChanged(nameof(Port));
                    OnPropertyChanged(PortDecimalPropertyName);
                    MarkDirty();
                }
            }
        }

        /// <summary>Encapsulates the name of the <see cref="PortDecimal" /> property. This field is constant.</summary>
        public const string PortDecimalPropertyName = "PortDecimal";

        /// <summary>
        /// <para>Gets/Sets the port value as a decimal. This takes the
        /// <see cref="Port"/> property, which is an int, and exposes
        /// it as a decimal. This is necessary in my environment
        /// because it needs to bind to a NumericUpDown control:
        /// a NumericUpDown control can only be bound to a decimal
        /// or non-nullable decimal property. Since the int property
        /// doesn't satisfy that, I'm using this as a work-around.
        /// A previous work-around was to use <see cref="System.ComponentModel.TypeConverter"/>,
        /// but it results in an exception during binding.
        /// </para>
        /// </summary>
        /// <value>
        /// The port value, as a decimal.
        /// </value>
        public decimal PortDecimal
        {
            get
            {
                return Port;
            }

            set
            {
                // The cast drops any fraction, for example 21.7 becomes 21.
                Port = (int)value;
            }
        }

        /// <summary>
        /// Gets or sets the connection properties represented by this instance.
        /// </summary>
        /// <value>
        /// The connection properties.
        /// </value>
        public SftpConnectionProperties ConnectionProperties
        {
            get
            {
                // Fields that do not apply to the protocol are sent as empty strings, whatever
                // remains in the backing values.
                string hostname = IsHostnameEnabled ? Hostname! : string.Empty;
                string username = IsUserNameEnabled ? Username! : string.Empty;
                string password = IsPasswordEnabled ? Password! : string.Empty;

                SftpConnectionProperties properties = new()
                {
                    Hostname = hostname,
                    Password = password,
                    Protocol = SelectedProtocol,
                    Username = username,
                };

                properties.Path = IsPathEditable ? Path! : string.Empty;
                // For Cloud, the path sent out is CloudPathId instead of Path.
                if (IsCloudSelected)
                    properties.Path = CloudPathId!;
                properties.Port = Port;

                return properties;
            }

            set
            {
                if (value != null)
                {
                    // The protocol is set first, because the enabled flags that filter the fields
                    // below depend on it.
                    SelectedProtocol = value.Protocol;
                    // Sftp is not offered by default, so it is added at position 1 when loaded
                    // settings use it; the selection is kept.
                    if ((SelectedProtocol == Protocol.Sftp) && !_availableProtocols.Contains(Protocol.Sftp))
                        _availableProtocols.Insert(1, Protocol.Sftp);

                    Hostname = IsHostnameEnabled ? value.Hostname : string.Empty;
                    Username = IsUserNameEnabled ? value.Username : string.Empty;
                    Password = IsPasswordEnabled ? value.Password : string.Empty;
                    if (IsCloudSelected)
                    {
                        Path = string.Empty;
                        CloudPathId = value.Path;
                    }
                    else
                        Path = IsPathEditable ? value.Path : string.Empty;

                    // For protocols with a disabled port, the stored port is replaced by the
                    // default port.
                    Port = IsPortEnabled ? value.Port : DefaultPortForProtocol(SelectedProtocol);
                }
            }
        }

        /// <summary>Encapsulates the name of the <see cref="IsHostnameEnabled" /> property. This field is constant.</summary>
        public const string IsHostnameEnabledPropertyName = "IsHostnameEnabled";

        /// <summary>
        /// Gets a value indicating whether the IP address is to be enabled in the GUI (regardless
        /// of whether the value is valid).
        /// </summary>
        /// <value>
        ///   <c>true</c> if hostname is to be enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsHostnameEnabled
        {
            get
            {
                return (SelectedProtocol != Protocol.Unc) && (SelectedProtocol != Protocol.Cloud);
            }
        }

        private bool _isForUploadingFiles;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is
        /// being used to establish a remote connection for
        /// pushing files. This affects business logic such as whether the
        /// user should be allowed to modify certain properties.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is for uploading files; otherwise, <c>false</c>.
        /// </value>
        public bool IsForUploadingFiles
        {
            get
            {
                return _isForUploadingFiles;
            }

            set
            {
                if (_isForUploadingFiles != value)
                {
                    _isForUploadingFiles = value;
                    OnPropertyChanged(nameof(IsForUploadingFiles));
                    OnPropertyChanged(IsPathEnabledPropertyName);
                }
            }
        }

        /// <summary>Encapsulates the name of the <see cref="IsPortEnabled" /> property. This field is constant.</summary>
        public const string IsPortEnabledPropertyName = "IsPortEnabled";

        /// <summary>
        /// Gets a value indicating whether the Port is to be enabled in the GUI (regardless
        /// of whether the value is valid).
        /// </summary>
        /// <value>
        ///   <c>true</c> if port is to be enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsPortEnabled
        {
            get
            {
                Protocol protocol = SelectedProtocol;
                return (protocol != Protocol.Cloud) && (protocol != Protocol.Http)
                    && (protocol != Protocol.Unc);
            }
        }

        /// <summary>Encapsulates the name of the <see cref="IsPathEnabled" /> property. This field is constant.</summary>
        public const string IsPathEnabledPropertyName = "IsPathEnabled";

        /// <summary>
        /// Gets a value indicating whether the destination directory path field is to be enabled in the GUI (regardless
        /// of whether the value is valid).
        /// </summary>
        /// <seealso cref="IsPathEditable"/>
        /// <value>
        ///   <c>true</c> if path is to be enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsPathEnabled
        {
            get
            {
                // HTTP allows a path only when uploading files; Cloud never allows one.
                return (IsForUploadingFiles || (SelectedProtocol != Protocol.Http))
                    && (SelectedProtocol != Protocol.Cloud);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the protocol selected has a user-modifiable path.
        /// </summary>
        /// <value>
        ///   <c>true</c> if path is to be enabled; otherwise, <c>false</c>.
        /// </value>
        private bool IsPathEditable
        {
            get
            {
                // Cloud counts as editable here even though the Path field is disabled, because
                // its path travels through CloudPathId.
                return IsPathEnabled || IsCloudSelected;
            }
        }

        /// <summary>Encapsulates the name of the <see cref="IsCloudSelected" /> property. This field is constant.</summary>
        public const string IsCloudSelectedPropertyName = "IsCloudSelected";

        /// <summary>
        /// Gets a value indicating whether the Cloud protocol is selected.
        /// </summary>
        public bool IsCloudSelected
        {
            get
            {
                return SelectedProtocol == Protocol.Cloud;
            }
        }

        /// <summary>Encapsulates the name of the <see cref="IsUserNameEnabled" /> property. This field is constant.</summary>
        public const string IsUserNameEnabledPropertyName = "IsUserNameEnabled";

        /// <summary>
        /// Gets a value indicating whether the username property is applicable for the selected protocol.
        /// </summary>
        /// <value>
        ///   <c>true</c> if username is to be enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsUserNameEnabled
        {
            get
            {
                return SelectedProtocol != Protocol.Cloud;
            }
        }

        /// <summary>Encapsulates the name of the <see cref="IsPasswordEnabled" /> property. This field is constant.</summary>
        public const string IsPasswordEnabledPropertyName = "IsPasswordEnabled";

        /// <summary>
        /// Gets a value indicating whether the password property is applicable for the selected protocol.
        /// </summary>
        /// <value>
        ///   <c>true</c> if password is to be enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsPasswordEnabled
        {
            get
            {
                return SelectedProtocol != Protocol.Cloud;
            }
        }

        /// <summary>
        /// Raises the <see cref="CloseRequestedMessage"/> message to indicate that the containing view should be closed.
        /// </summary>
        public void RequestClose()
        {
            _ = Messenger.Send(new CloseRequestedMessage());
        }

        /// <summary>
        /// Message to be raised by this instance so that the containing
        /// view can close itself.
        /// </summary>
        public class CloseRequestedMessage
        {
        }
    }
}

/*
 * Edits a cloned copy of workflow e-mail settings: the SMTP connection fields, per-message-type
 * subject and body templates, and a test send. Connection fields are rebuilt into
 * SmtpConnectionProperties whenever needed, and each field change re-evaluates the apply and test
 * commands. Switching the selected template saves the current subject and body into the clone,
 * then loads the new type's. ApplyChanges writes connection and template edits into the clone and
 * raises Closing. Message type labels come from the NeedResourceString event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ContentManager.DataModel;
using ContentManager.Services;
using CommunityToolkit.Mvvm.Input;
using ZalvaTro.UtilWpf.ViewModels;
using static Logging;

namespace ContentManager.UI.ViewModels.Workflow
{
    /// <summary>
    /// Pairs a message type with the text shown for it in the template list.
    /// </summary>
    public class WorkflowMessageTypeViewModel
    {
        public WorkflowMessageTypeViewModel(WorkflowMessageType messageType, string messageTypeDescription)
        {
            MessageType = messageType;
            MessageTypeDescription = messageTypeDescription;
        }

        public WorkflowMessageType MessageType { get; private set; }

        public string MessageTypeDescription { get; private set; }
    }

    /// <summary>
    /// A handler fills ResourceString for ResourceKey; it stays null if no handler sets it.
    /// </summary>
    public class NeedResourceStringEventArgs : EventArgs
    {
        public NeedResourceStringEventArgs(string resourceKey)
        {
            ResourceKey = resourceKey;
        }

        public string ResourceKey { get; private set; }

        public string ResourceString { get; set; }
    }

    public class WorkflowEmailSettingsViewModel : MvvmViewModelBase
    {
        /// <summary>
        /// The prefix plus the enum value's name forms the lookup key for each message type's
        /// label.
        /// </summary>
        private const string MessageTypeResourceKeyPrefix = "workflowmsg-";
        /// <summary>
        /// SendTestEmailStatus holds one of these key strings, or null before any send.
        /// </summary>
        private const string SendEmailStatusInProgress = "workflowemailtest-InProgress";
        private const string SendEmailStatusSuccess = "workflowemailtest-Success";
        private const string SendEmailStatusFailure = "workflowemailtest-Failure";

        /// <summary>
        /// Used when the settings carry no connection properties.
        /// </summary>
        private const int DefaultSmtpPort = 25;

        private readonly WorkflowSettings _settings;
        private readonly INotificationService _notificationSvc;
        private readonly string _testMessageSubject;
        private readonly string _testMessageBody;

        private WorkflowMessageTypeViewModel _selectedTemplate;
        private string _subjectTemplate;
        private string _bodyTemplate;
        private string _sendTestEmailStatus;
        private bool _isSendingTestEmail;
        private IRelayCommand _applyChangesCommand;
        private IRelayCommand _sendTestEmailCommand;
        
        private string _smtpServer;
        private int _smtpPort;
        private string _smtpUsername;
        private string _smtpPassword;
        private string _smtpSourceAddress;
        private bool _smtpUseSsl;
        private string _testToAddress;

        public WorkflowEmailSettingsViewModel(WorkflowSettings settings)
            : this(settings, null)
        {
        }

        public WorkflowEmailSettingsViewModel(WorkflowSettings settings, INotificationService notificationSvc)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }

            // Edits go to a clone, so the caller's object is unchanged; the edited copy is read
            // back through Settings.
            _settings = (WorkflowSettings)settings.Clone();

            // Assigning through the properties raises notifications and reads both command
            // getters, which creates the commands during construction.
            if (_settings.NotificationConnectionProperties != null)
            {
                SmtpConnectionProperties connProps = _settings.NotificationConnectionProperties;
                SmtpServer = connProps.Hostname;
                SmtpPort = connProps.Port;
                SmtpUsername = connProps.Username;
                SmtpPassword = connProps.Password;
                SmtpUseSsl = connProps.UseSecureConnection;
                SmtpSourceAddress = connProps.SourceEmailAddress;
            }
            else
            {
                // The other SMTP fields stay null in this branch.
                SmtpPort = DefaultSmtpPort;
            }

            // With no service given, a new NotificationService is created, so the one-argument
            // constructor always sends through it.
            _notificationSvc = notificationSvc ?? new NotificationService();

            _testMessageSubject = string.Format("Test of {0} e-mail settings", "Content Experience Builder");
            _testMessageBody = string.Format("This is a test e-mail message sent from {0}.", "Content Experience Builder");
        }

        #region Public Properties

        public string SmtpServer
        {
            get
            {
                return _smtpServer;
            }
            set
            {
                // Each connection field re-evaluates both commands, because each one feeds the
                // generated connection properties that both commands validate.
                SetPropertyAndNotifyCanExecuteChanged(ref _smtpServer, value, new[] { ApplyChangesCommand, SendTestEmailCommand }, "SmtpServer");
            }
        }

        public int SmtpPort
        {
            get
            {
                return _smtpPort;
            }
            set
            {
                SetPropertyAndNotifyCanExecuteChanged(ref _smtpPort, value, new[] { ApplyChangesCommand, SendTestEmailCommand }, "SmtpPort");
            }
        }

        public string SmtpUsername
        {
            get
            {
                return _smtpUsername;
            }
            set
            {
                SetPropertyAndNotifyCanExecuteChanged(ref _smtpUsername, value, new[] { ApplyChangesCommand, SendTestEmailCommand }, "SmtpUsername");
            }
        }

        public string SmtpPassword
        {
            get
            {
                return _smtpPassword;
            }
            set
            {
                SetPropertyAndNotifyCanExecuteChanged(ref _smtpPassword, value, new[] { ApplyChangesCommand, SendTestEmailCommand }, "SmtpPassword");
            }
        }

        public string SmtpSourceAddress
        {
            get
            {
                return _smtpSourceAddress;
            }
            set
            {
                SetPropertyAndNotifyCanExecuteChanged(ref _smtpSourceAddress, value, new[] { ApplyChangesCommand, SendTestEmailCommand }, "SmtpSourceAddress");
            }
        }

        public bool SmtpUseSsl
        {
            get
            {
                return _smtpUseSsl;
            }
            set
            {
                SetPropertyAndNotifyCanExecuteChanged(ref _smtpUseSsl, value, new[] { ApplyChangesCommand, SendTestEmailCommand }, "SmtpUseSsl");
            }
        }

        public string TestToAddress
        {
            get
            {
                return _testToAddress;
            }
            set
            {
                // The recipient matters only to the test command, so only that command is
                // re-evaluated.
                SetPropertyAndNotifyCanExecuteChanged(ref _testToAddress, value, SendTestEmailCommand, "TestToAddress");
            }
        }

        public IEnumerable<WorkflowMessageTypeViewModel> MessageTypes
        {
            get
            {
                // Built anew on every read: one entry per enum value, sorted by label. Each read
                // creates new instances, so SelectedTemplate, which compares by reference, treats
                // an entry from a new read as a different item.
                List<WorkflowMessageTypeViewModel> vms = new List<WorkflowMessageTypeViewModel>();
                foreach (object o in Enum.GetValues(typeof(WorkflowMessageType)))
                {
                    string resourceKey = MessageTypeResourceKeyPrefix + o.ToString();
                    // For an enum value Foo the key is "workflowmsg-Foo". If no handler supplies a
                    // string, the label is "Foo".
                    string resourceString = OnNeedResourceString(resourceKey) ?? o.ToString();

                    WorkflowMessageTypeViewModel vm = new WorkflowMessageTypeViewModel((WorkflowMessageType)o, resourceString);
                    vms.Add(vm);
                }

                return vms.OrderBy(x => x.MessageTypeDescription);
            }
        }
        
        public WorkflowMessageTypeViewModel SelectedTemplate
        {
            get
            {
                return _selectedTemplate;
            }
            set
            {
                // The outgoing subject and body are saved before the field changes, so they are
                // stored under the old message type and not the new one.
                if (_selectedTemplate != value)
                {
                    ApplyViewModelTemplateToSettings();
                    _selectedTemplate = value;
                    OnPropertyChanged("SelectedTemplate");

                    // Clearing the selection clears the subject and body as well.
                    this.SubjectTemplate = (_selectedTemplate != null) ? _settings.SubjectForMessageType(_selectedTemplate.MessageType) : null;
                    this.BodyTemplate = (_selectedTemplate != null) ? _settings.BodyForMessageType(_selectedTemplate.MessageType) : null;
                }
            }
        }

        public string SubjectTemplate
        {
            get
            {
                return _subjectTemplate;
            }
            set
            {
                // Template edits do not affect either command. They reach the settings only when
                // the selection changes or on apply.
                SetProperty(ref _subjectTemplate, value, "SubjectTemplate");
            }
        }

        public string BodyTemplate
        {
            get
            {
                return _bodyTemplate;
            }
            set
            {
                SetProperty(ref _bodyTemplate, value, "BodyTemplate");
            }
        }

        /// <summary>
        /// Gets status for sending test email.
        /// </summary>
        /// <remarks>This will either be one of four states:
        /// - Empty
        /// - Sending test email
        /// - Success
        /// - Failure
        /// </remarks>
        public string SendTestEmailStatus
        {
            get
            {
                return _sendTestEmailStatus;
            }
            private set
            {
                SetProperty(ref _sendTestEmailStatus, value, "SendTestEmailStatus");
            }
        }

        /// <summary>
        /// The clone being edited. It already holds template edits saved by switching the
        /// selection, even if ApplyChanges never runs.
        /// </summary>
        public WorkflowSettings Settings
        {
            get
            {
                return _settings;
            }
        }
        
        #endregion

        #region Command Implementations

        /// <summary>
        /// Created on first read, which happens during construction because setting SmtpPort builds
        /// the command array.
        /// </summary>
        public IRelayCommand ApplyChangesCommand
        {
            get
            {
                if (_applyChangesCommand == null)
                {
                    _applyChangesCommand = new RelayCommand(ApplyChanges, CanApplyChanges);
                }

                return _applyChangesCommand;
            }
        }

        public IRelayCommand SendTestEmailCommand
        {
            get
            {
                if (_sendTestEmailCommand == null)
                {
                    _sendTestEmailCommand = new RelayCommand(SendTestEmail, CanSendTestEmail);
                }

                return _sendTestEmailCommand;
            }
        }

        #endregion

        #region ApplyChanges Implementation

        private void ApplyChanges()
        {
            // A blank server gives null, which clears the stored connection properties.
            SmtpConnectionProperties connProps = GenerateSmtpConnectionProperties();
            _settings.NotificationConnectionProperties = connProps;

            ApplyViewModelTemplateToSettings();

            // Detaches the completion handler in case a test send attached it and is still in
            // flight.
            _notificationSvc.SendCompleted -= NotificationSvc_SendCompleted;

            // Closing carries no data; the edited settings are available through Settings.
            OnClosing();
        }

        private bool CanApplyChanges()
        {
            SmtpConnectionProperties connProps = GenerateSmtpConnectionProperties();
            // A blank server is accepted because it means no connection at all; any other
            // combination must pass IsValid. Both cases are blocked while a test send is in
            // progress.
            return !_isSendingTestEmail && (connProps == null || SmtpConnectionProperties.IsValid(connProps));
        }

        private SmtpConnectionProperties GenerateSmtpConnectionProperties()
        {
            // Only the server decides whether properties are built; the other fields may still be
            // null or empty.
            SmtpConnectionProperties connProps = (!string.IsNullOrWhiteSpace(SmtpServer))
                ? new SmtpConnectionProperties()
                : null;

            if (connProps != null)
            {
                connProps.Hostname = SmtpServer;
                connProps.Port = SmtpPort;
                connProps.Username = SmtpUsername;
                connProps.Password = SmtpPassword;
                connProps.SourceEmailAddress = SmtpSourceAddress;
                connProps.UseSecureConnection = SmtpUseSsl;
            }

            return connProps;
        }

        #endregion

        #region SendTestEmail Implementation

        private void SendTestEmail()
        {
            SmtpConnectionProperties connProps = GenerateSmtpConnectionProperties();
            // The validity check is repeated because a command's Execute can be called without
            // first checking CanExecute.
            if (SmtpConnectionProperties.IsValid(connProps))
            {
                try
                {
                    // Subscribed before sending so that a completion raised during SendMessage is
                    // still handled.
                    _notificationSvc.SendCompleted += NotificationSvc_SendCompleted;

                    // The status and busy flag are set before SendMessage so a completion raised
                    // during the call is not overwritten; both commands stay disabled until completion.
                    SendTestEmailStatus = SendEmailStatusInProgress;
                    _isSendingTestEmail = true;

                    NotificationMessage msg = new NotificationMessage(connProps,
                        SmtpSourceAddress, TestToAddress,
                        _testMessageSubject, _testMessageBody);

                    _notificationSvc.SendMessage(msg);

                    // Both commands now report false from CanExecute because _isSendingTestEmail
                    // is set.
                    ApplyChangesCommand.NotifyCanExecuteChanged();
                    SendTestEmailCommand.NotifyCanExecuteChanged();
                }
                catch (Exception ex)
                {
                    // A synchronous failure undoes the state the way a failed completion would:
                    // status set to failure, handler removed, flag cleared and commands
                    // re-evaluated.
                    Logger.Error("SendTestMail: Error sending test email.", ex);

                    SendTestEmailStatus = SendEmailStatusFailure;
                    _notificationSvc.SendCompleted -= NotificationSvc_SendCompleted;

                    _isSendingTestEmail = false;
                    ApplyChangesCommand.NotifyCanExecuteChanged();
                    SendTestEmailCommand.NotifyCanExecuteChanged();
                }
            }
        }

        private void NotificationSvc_SendCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // Unsubscribes first so each send is handled once; the next test subscribes again.
            _notificationSvc.SendCompleted -= NotificationSvc_SendCompleted;

            // Only e.Error decides the reported result.
            SendTestEmailStatus = (e.Error == null)
                    ? SendEmailStatusSuccess
                    : SendEmailStatusFailure;

            _isSendingTestEmail = false;

            ApplyChangesCommand.NotifyCanExecuteChanged();
            SendTestEmailCommand.NotifyCanExecuteChanged();
        }

        private bool CanSendTestEmail()
        {
            SmtpConnectionProperties connProps = GenerateSmtpConnectionProperties();
            // Needs no send in progress, a valid connection, and a recipient that is non-blank and
            // passes the address check.
            return !_isSendingTestEmail &&
                SmtpConnectionProperties.IsValid(connProps) &&
                !string.IsNullOrWhiteSpace(TestToAddress) &&
                SmtpConnectionProperties.IsValidEmailAddress(TestToAddress);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Stores the editor's subject and body under the selected message type. With no selection
        /// nothing is written. Runs on selection change and on apply.
        /// </summary>
        private void ApplyViewModelTemplateToSettings()
        {
            if (_selectedTemplate != null)
            {
                _settings.SetSubjectForMessageType(_selectedTemplate.MessageType, this.SubjectTemplate);
                _settings.SetBodyForMessageType(_selectedTemplate.MessageType, this.BodyTemplate);
            }
        }

        /// <summary>
        /// Raises the NeedResourceString event.
        /// </summary>
        /// <param name="resourceString">The resource string key.</param>
        /// <returns>The resource string, or null if no localized string is defined.</returns>
        private string OnNeedResourceString(string resourceString)
        {
            // Returns null when there is no subscriber or when the handler leaves ResourceString
            // unset. All handlers share one args object, so the value left by the last handler
            // wins.
            string output = null;
            EventHandler<NeedResourceStringEventArgs> ev = NeedResourceString;
            if (ev != null)
            {
                NeedResourceStringEventArgs args = new NeedResourceStringEventArgs(resourceString);
                ev(this, args);
                output = args.ResourceString;
            }

            return output;
        }

        #endregion

        #region Events

        public event EventHandler<NeedResourceStringEventArgs> NeedResourceString;

        public event EventHandler<EventArgs> Closing;
        private void OnClosing()
        {
            // Copying the delegate to a local means an unsubscribe between the null check and the
            // call cannot cause a null invocation.
            EventHandler<EventArgs> ev = this.Closing;
            if (ev != null)
            {
                ev(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}

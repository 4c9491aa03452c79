/*
 * Edits a private copy of the workflow e-mail settings: the SMTP connection fields and a subject
 * and body template for each message type. The copy is handed back through Settings once changes
 * are applied. The constructor copies SMTP values from the cloned settings into plain properties,
 * and GenerateSmtpConnectionProperties rebuilds a connection object from them whenever a command
 * checks or runs. Templates are edited one message type at a time, and changing SelectedTemplate
 * writes the open subject and body back before the next type is loaded. A test message goes
 * through the notification service, whose SendCompleted event sets the status and clears the
 * _isSendingTestEmail flag that disables both commands in the meantime.
 */
namespace ContentManager.UI.Workflow {
  using ContentManager.DataModel;
  using ContentManager.Services;
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Linq;
  using System.Windows.Input;

  public class WorkflowEmailSettingsViewModel : GalaSoft.MvvmLight.ViewModelBase {
    private const string SelectedTemplatePropertyName = "SelectedTemplate";
    private const string SubjectTemplatePropertyName = "SubjectTemplate";
    private const string BodyTemplatePropertyName = "BodyTemplate";
    private const string SendTestEmailStatusPropertyName = "SendTestEmailStatus";

    /// <summary>
    /// Prepended to each WorkflowMessageType name to form the key that is asked of
    /// NeedResourceString.
    /// </summary>
    private const string MessageTypeResourceKeyPrefix = "workflowmsg-";
    /// <summary>
    /// SendTestEmailStatus holds one of these keys rather than the message text itself.
    /// </summary>
    private const string SendEmailStatusInProgress = "workflowemailtest-InProgress";
    private const string SendEmailStatusSuccess = "workflowemailtest-Success";
    private const string SendEmailStatusFailure = "workflowemailtest-Failure";

    /// <summary>
    /// Used only when the supplied settings carry no SMTP connection, so the port field starts at
    /// 25 instead of 0.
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
    private ICommand _applyChangesCommand;
    private ICommand _sendTestEmailCommand;

    public WorkflowEmailSettingsViewModel(WorkflowSettings settings) : this(settings, null) { }

    public WorkflowEmailSettingsViewModel(WorkflowSettings settings, INotificationService notificationSvc) {
      if (settings == null) {
        throw new ArgumentNullException("settings");
      }
      // All edits go to the object returned by Clone, not to the passed settings, and that copy is
      // what Settings exposes.
      _settings = (WorkflowSettings)settings.Clone();
      // With no stored connection the SMTP fields stay empty apart from the default port, and an
      // empty server later means no connection is saved.
      if (_settings.NotificationConnectionProperties != null) {
        SmtpConnectionProperties props = _settings.NotificationConnectionProperties;
        this.SmtpServer = props.Hostname;
        this.SmtpPort = props.Port;
        this.SmtpUsername = props.Username;
        this.SmtpPassword = props.Password;
        this.SmtpUseSsl = props.UseSecureConnection;
        this.SmtpSourceAddress = props.SourceEmailAddress;
      }
      else {
        this.SmtpPort = DefaultSmtpPort;
      }
      // The one-argument constructor passes null here, so a NotificationService is created by
      // default.
      this._notificationSvc = notificationSvc ?? new NotificationService();
      this._testMessageSubject = string.Format("Test of {0} e-mail settings", UI.Utilities.UiUtil.ContentManagerAppName);
      this._testMessageBody = string.Format("This is a test e-mail message sent from {0}.", UI.Utilities.UiUtil.ContentManagerAppName);
    }

    public string SmtpServer { get; set; }
    public int SmtpPort { get; set; }
    public string SmtpUsername { get; set; }
    public string SmtpPassword { get; set; }
    public string SmtpSourceAddress { get; set; }
    public bool SmtpUseSsl { get; set; }
    public string TestToAddress { get; set; }

    /// <summary>
    /// Rebuilt on every read with one view model per enum value. Each description comes from the
    /// NeedResourceString handler, or is the plain enum name when there is no handler or it answers
    /// null, and the list is sorted by that description.
    /// </summary>
    public IEnumerable<WorkflowMessageTypeViewModel> MessageTypes {
      get {
        var vms = new List<WorkflowMessageTypeViewModel>();
        foreach (WorkflowMessageType msgType in Enum.GetValues(typeof(WorkflowMessageType))) {
          var resKey = MessageTypeResourceKeyPrefix + msgType.ToString();
          var resString = this.OnNeedResourceString(resKey) ?? msgType.ToString();
          var vm = new WorkflowMessageTypeViewModel(msgType, resString);
          vms.Add(vm);
        }
        return vms.OrderBy(x => x.MessageTypeDescription);
      }
    }

    public WorkflowMessageTypeViewModel SelectedTemplate {
      get {
        return this._selectedTemplate;
      }
      set {
        if (this._selectedTemplate != value) {
          // Must run before the field changes: it saves the current subject and body under the old
          // message type, so edits survive a switch of template.
          this.ApplyViewModelTemplateToSettings();
          this._selectedTemplate = value;
          this.RaisePropertyChanged(SelectedTemplatePropertyName);
          // Clearing the selection clears the subject and body as well.
          this.SubjectTemplate = (this._selectedTemplate != null) ? this._settings.SubjectForMessageType(this._selectedTemplate.MessageType) : null;
          this.BodyTemplate = (this._selectedTemplate != null) ? this._settings.BodyForMessageType(this._selectedTemplate.MessageType) : null;
        }
      }
    }

    public string SubjectTemplate {
      get { return this._subjectTemplate; }
      set {
        if (this._subjectTemplate != value) {
          this._subjectTemplate = value;
          RaisePropertyChanged(SubjectTemplatePropertyName);
        }
      }
    }

    public string BodyTemplate {
      get { return this._bodyTemplate; }
      set {
        if (this._bodyTemplate != value) {
          this._bodyTemplate = value;
          RaisePropertyChanged(BodyTemplatePropertyName);
        }
      }
    }

    public string SendTestEmailStatus {
      get { return this._sendTestEmailStatus; }
      private set {
        if (this._sendTestEmailStatus != value) {
          this._sendTestEmailStatus = value;
          RaisePropertyChanged(SendTestEmailStatusPropertyName);
        }
      }
    }

    /// <summary>
    /// The working copy; after Closing it holds the applied SMTP connection and templates.
    /// </summary>
    public WorkflowSettings Settings { get { return this._settings; } }

    public ICommand ApplyChangesCommand {
      get {
        if (this._applyChangesCommand == null) {
          // Can-execute is recomputed from the current fields on each query, so the command
          // follows edits to the SMTP properties.
          this._applyChangesCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(this.ApplyChanges, this.CanApplyChanges, false);
        }
        return this._applyChangesCommand;
      }
    }

    public ICommand SendTestEmailCommand {
      get {
        if (this._sendTestEmailCommand == null) {
          this._sendTestEmailCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(this.SendTestEmail, this.CanSendTestEmail, false);
        }
        return this._sendTestEmailCommand;
      }
    }

    /// <summary>
    /// The connection is saved first, then the template still on screen, which would otherwise be
    /// saved only on a template switch. The handler is detached so a test send that finishes later
    /// is no longer reported here.
    /// </summary>
    private void ApplyChanges() {
      SmtpConnectionProperties props = this.GenerateSmtpConnectionProperties();
      this._settings.NotificationConnectionProperties = props;
      this.ApplyViewModelTemplateToSettings();
      this._notificationSvc.SendCompleted -= this.NotificationSvc_SendCompleted;
      this.OnClosing();
    }

    /// <summary>
    /// A blank server makes props null, which is allowed and saves no connection; otherwise the
    /// fields must pass IsValid. Nothing may be applied while a test send is running.
    /// </summary>
    private bool CanApplyChanges() {
      SmtpConnectionProperties props = this.GenerateSmtpConnectionProperties();
      return !this._isSendingTestEmail && (props == null || SmtpConnectionProperties.IsValid(props));
    }

    /// <summary>
    /// Returns null when SmtpServer is null, empty or whitespace, such as "  "; otherwise it
    /// returns a new object filled from the current fields.
    /// </summary>
    private SmtpConnectionProperties GenerateSmtpConnectionProperties() {
      SmtpConnectionProperties props = 
        string.IsNullOrWhiteSpace(this.SmtpServer) ? null : new SmtpConnectionProperties();
      if (props != null) {
        props.Hostname = this.SmtpServer;
        props.Port = this.SmtpPort;
        props.Username = this.SmtpUsername;
        props.Password = this.SmtpPassword;
        props.SourceEmailAddress = this.SmtpSourceAddress;
        props.UseSecureConnection = this.SmtpUseSsl;
      }
      return props;
    }

    private void SendTestEmail() {
      SmtpConnectionProperties props = this.GenerateSmtpConnectionProperties();
      // Invalid settings do nothing: there is no status change and no subscription.
      if (SmtpConnectionProperties.IsValid(props)) {
        try {
          // Subscribed once per send and removed by the completion handler or by the catch below,
          // so repeated tests do not stack handlers.
          this._notificationSvc.SendCompleted += this.NotificationSvc_SendCompleted;
          // Set before SendMessage, so a completion raised during the call is not overwritten.
          this.SendTestEmailStatus = SendEmailStatusInProgress;
          this._isSendingTestEmail = true;
          // The from address is SmtpSourceAddress and the to address is TestToAddress; the subject
          // and body are the fixed texts built in the constructor.
          NotificationMessage msg = new NotificationMessage(props, this.SmtpSourceAddress, this.TestToAddress, this._testMessageSubject, this._testMessageBody);
          this._notificationSvc.SendMessage(msg);
        }
        catch (Exception ex) {
          Logging.Logger.Error("SendTestMail: Error sending test email.", ex);
          this.SendTestEmailStatus = SendEmailStatusFailure;
          this._notificationSvc.SendCompleted -= this.NotificationSvc_SendCompleted;
          this._isSendingTestEmail = false;
        }
      }
    }

    /// <summary>
    /// Ends a test send: any non-null e.Error reports failure, and clearing the flag enables the
    /// commands again.
    /// </summary>
    void NotificationSvc_SendCompleted(object sender, AsyncCompletedEventArgs e) {
      this._notificationSvc.SendCompleted -= this.NotificationSvc_SendCompleted;
      this.SendTestEmailStatus = e.Error == null ? SendEmailStatusSuccess : SendEmailStatusFailure;
      this._isSendingTestEmail = false;
    }

    /// <summary>
    /// Requires an idle state, a valid connection and a recipient that is non-blank and passes
    /// IsValidEmailAddress.
    /// </summary>
    private bool CanSendTestEmail() {
      SmtpConnectionProperties props = GenerateSmtpConnectionProperties();
      return (!this._isSendingTestEmail &&
        SmtpConnectionProperties.IsValid(props) && !string.IsNullOrWhiteSpace(this.TestToAddress) &&
        SmtpConnectionProperties.IsValidEmailAddress(this.TestToAddress));
    }

    /// <summary>
    /// Does nothing when no template is selected, so a cleared selection writes nothing to the
    /// settings.
    /// </summary>
    private void ApplyViewModelTemplateToSettings() {
      if (this.SelectedTemplate != null) {
        this._settings.SetSubjectForMessageType(this._selectedTemplate.MessageType, this.SubjectTemplate);
        this._settings.SetBodyForMessageType(this._selectedTemplate.MessageType, this.BodyTemplate);
      }
    }

    #region Events
    public event EventHandler<NeedResourceStringEventArgs> NeedResourceString;
    /// <summary>
    /// Returns null when there is no subscriber; otherwise it returns whatever the handler put in
    /// args.ResourceString, which may still be null.
    /// </summary>
    private string OnNeedResourceString(string resourceString) {
      string result = null;
      if (this.NeedResourceString != null) {
        var args = new NeedResourceStringEventArgs(resourceString);
        this.NeedResourceString(this, args);
        result = args.ResourceString;
      }
      return result;
    }

    public event EventHandler<EventArgs> Closing;
    /// <summary>
    /// Raised only from ApplyChanges in this class.
    /// </summary>
    private void OnClosing() {
      if (this.Closing != null) {
        this.Closing(this, EventArgs.Empty);
      }
    }
    #endregion
  }
}

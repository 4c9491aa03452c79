/*
 * Runs one deployment, export or publish inside a dialog and shows its progress, its problems and
 * the result for each machine. The constructor builds a DeploymentPublisher and subscribes to its
 * events. OnLoad starts Deploy on a thread-pool task, so each handler re-posts itself to the UI
 * thread with BeginInvoke and returns early once the form is disposing or has no window handle.
 * Problems fill the upper grid, where the user picks options. Resolve turns those options into
 * index lists and then calls ContinueDeploy. Results for each machine fill the lower grid, and
 * Completed colours the status panel. ModeMessage builds the verb text for every label from the
 * publisher's Mode, and the OK button's Click handler is swapped between Resolve and Continue,
 * with each handler detaching itself after one click.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;
using ContentManager.UI.Shared.Settings;
using ZalvaTro.Deploy;
using ZalvaTro.Deploy.Apps;
using ZalvaTro.Deploy.DeploymentProblems;
using ZALVATRO.Import.Apps;
using ZALVATRO.ContentManagerShared.NetworkMonitor;
using ZalvaTro.Download;
using ContentManager.Util;
using Signage;

namespace ContentManager.UI.Forms.Deployment
{
    public class DeploymentDialog : Form
    {
        /// <summary>
        /// Joined with a resolution type's Name to form a resource key, so a type named Skip is
        /// looked up as "deployment_resolution_Skip".
        /// </summary>
        private const string _deploymentResolutionKeyPrefix = "deployment_resolution_";

        private readonly DeploymentPublisher _publisher;
        /// <summary>
        /// Once any machine reports an error this flag stays set. HandleCompleted reads it to
        /// choose between the success text and the failure text.
        /// </summary>
        private bool _hasDeploymentErrors;
        private IUserSettings _userSettings;
        private IContainer components;
        private Button _cancelButton;
        private Button _okButton;
        private Label _statusLabel;
        private DataGridView _problemGrid;
        private ToolTip problemToolTip;
        private CheckBox _behaviorCheckBox;
        private Panel _statusPanel;
        private DataGridViewTextBoxColumn _machineColumn;
        private DataGridViewTextBoxColumn _sourceColumn;
        private DataGridViewTextBoxColumn _problemColumn;
        private DataGridViewComboBoxColumn _resolutionColumn;
        private DataGridView _deploymentGrid;
        private DataGridViewTextBoxColumn _deploymentItemColumn;
        private DataGridViewTextBoxColumn _deploymentStatusColumn;
        private Label _itemTransferStatusLabel;
        private SplitContainer _splitContainer;

        #region Constructor

        /// <summary>
        /// Constructs the DeploymentDialog
        /// </summary>
        /// <param name="level">the level</param>
        /// <param name="options">deploy options</param>
        /// <param name="originalDeploymentTypes">if not null, subset of deployment types.</param>
        public DeploymentDialog(IDataProviderHelper dataHelper, string deploymentId, ILevel level, DeploymentOptions options, MachineDeploymentType[] originalDeploymentTypes, DeploymentMode mode, IUserSettings userSettings)
        {
            // Must run first, because every following line sets properties on controls that this
            // call creates.
            InitializeComponent();
            _userSettings = userSettings;
            // Kept hidden until a problem batch needs user input and the publisher allows the
            // chosen behaviour to be persisted.
            _behaviorCheckBox.Visible = false;
            _statusLabel.Text = "Processing files.";
            _itemTransferStatusLabel.Text = String.Empty;
            // The publisher must exist before ModeMessage is called below, because ModeMessage
            // reads _publisher.Mode.
            _publisher = CreateDeploymentPublisher(dataHelper, deploymentId, level, options, originalDeploymentTypes, mode);

            // These events can be raised from the background deploy task, so each handler marshals
            // itself to the UI thread.
            _publisher.Completed += Publisher_Completed;
            _publisher.Error += Publisher_Error;
            _publisher.FileTransferProgress += Publisher_FileTransferProgress;
            _publisher.ProblemsFound += Publisher_ProblemsFound;
            _publisher.Progress += Publisher_Progress;
            _publisher.DeploymentComplete += Publisher_DeploymentComplete;
            _publisher.ProblemProgress += Publisher_ProblemProgress;

            // With no prefix or suffix this is the bare mode word, for example "Export" in Export
            // mode or "Deploy" in the default modes.
            Text = ModeMessage(false, false, null, null);
            // The cloud app modes relabel the first column of both grids, so that rows name the
            // app instead of a channel.
            if (_publisher.Mode == DeploymentMode.ExportCloudApp)
            {
                _machineColumn.HeaderText = "Cloud App";
                _deploymentItemColumn.HeaderText = "Cloud App";
            }
            else if (_publisher.Mode == DeploymentMode.ExportConfigurableCloudApp)
            {
                _machineColumn.HeaderText = "Cloud Appmaker";
                _deploymentItemColumn.HeaderText = "Cloud Appmaker";
            }

            // Runs after InitializeComponent so that saved bounds replace the designer size.
            LoadSettings();
            KeyDown += Form_KeyDown;
        }

        #endregion

        #region Deployment Publisher events

        private void Publisher_ProblemProgress(object sender, DeploymentProblemProgressEventArgs e)
        {
            HandleProblemProgress(e);
        }

        private void HandleProblemProgress(DeploymentProblemProgressEventArgs e)
        {
            // BeginInvoke needs a live window handle, so events that arrive before the handle
            // exists or after closing starts are dropped. The InvokeRequired branch posts the same
            // method to the UI thread, where the second call falls through to the real work.
            if (Disposing || IsDisposed || !IsHandleCreated)
                return;

            if (InvokeRequired)
            {
                BeginInvoke(new Action<DeploymentProblemProgressEventArgs>(HandleProblemProgress), e);
                return;
            }

            // The row is matched by the problem object stored in its Tag. If the row is gone, for
            // example after the grid was cleared, the event is ignored.
            DataGridViewRow row = FindRowByProblem(e.Problem);
            if (row != null)
            {
                var cell = (DataGridViewComboBoxCell)row.Cells[_resolutionColumn.Index];
                // A value of exactly 100 shows the final result. Any other value shows an orange
                // "In progress..." text. Both paths make the option cell read-only.
                if (e.PercentComplete == 100)
                    SetResolutionResultMessage(cell, e);
                else
                    SetCellMessage(cell, "In progress...", Color.Orange);
            }
        }

        private void Publisher_DeploymentComplete(object sender, DeploymentCompleteEventArgs e)
        {
            HandleDeploymentComplete(e);
        }

        private void HandleDeploymentComplete(DeploymentCompleteEventArgs e)
        {
            if (Disposing || IsDisposed || !IsHandleCreated)
                return;

            if (InvokeRequired)
            {
                BeginInvoke(new Action<DeploymentCompleteEventArgs>(HandleDeploymentComplete), e);
                return;
            }

            // The compound OR keeps the flag set, so a later machine that succeeds does not hide
            // an earlier failure.
            _hasDeploymentErrors |= e.Error != null;

            // The row's Tag keeps the error, and DeploymentGrid_CellClick reads it to show a
            // tooltip on failed rows only.
            var row = NewRowFromDeployment(e.Machine.Name, e.Error, e.IsWebSign);

            _deploymentGrid.Rows.Add(row);
        }

        private void Publisher_Progress(object sender, DeploymentProgressEventArgs e)
        {
            HandleProgress(e);
        }

        private void HandleProgress(DeploymentProgressEventArgs e)
        {
            if (Disposing || IsDisposed || !IsHandleCreated)
                return;

            if (InvokeRequired)
            {
                BeginInvoke(new Action<DeploymentProgressEventArgs>(HandleProgress), e);
                return;
            }

            // States not listed here change no label.
            switch (e.CurrentState)
            {
                case DeploymentState.ProblemFinder:
                    HandleProblemFinderProgress(e);
                    break;
                case DeploymentState.ProblemResolver:
                    HandleProblemResolverProgress(e);
                    break;
                case DeploymentState.MetadataPublisher:
                    HandleMetadataPublisherProgress(e);
                    break;
                case DeploymentState.Export:
                    HandleExporterProgress(e);
                    break;
                case DeploymentState.HashValueComputer:
                    HandleHashValueComputerProgress(e);
                    break;
                case DeploymentState.RemoteServerUploader:
                    HandleRemoteServerUploaderProgress(e);
                    break;
                case DeploymentState.CloudProblemFinder:
                    HandleCloudProblemFinderProgress(e);
                    break;
                case DeploymentState.CloudUpload:
                    HandleCloudUploadProgress(e);
                    break;
                case DeploymentState.WebSignProblemFinder:
                    HandleWebSignsProblemFinderProgress(e);
                    break;
            }
        }

        private void HandleRemoteServerUploaderProgress(DeploymentProgressEventArgs e)
        {
            // Every StatusEvent other than StateChanged must be one of these five keys, because
            // the dictionary indexer below is used without a check. The {0} placeholder receives
            // the remote location name.
            var map = new Dictionary<DeploymentProgressEvent, string>
                {
                    { DeploymentProgressEvent.Connecting, "Connecting to '{0}'..." },
                    { DeploymentProgressEvent.Connected, "Connected to '{0}'. Reading content repository..." },
                    { DeploymentProgressEvent.UploadingContent, "Uploading content files to '{0}'..." },
                    { DeploymentProgressEvent.DeployingManifests, "Deploying manifests to '{0}'..." },
                    { DeploymentProgressEvent.CommittingContent, "Committing content upload to '{0}'..." },
                };

            if (e.StatusEvent == DeploymentProgressEvent.StateChanged)
                HandleStateChanged("Deploying to remote servers...");
            else
                _statusLabel.Text = String.Format(map[e.StatusEvent], e.ConnectionProperties.GetDeploymentLocationName());
        }

        private void HandleHashValueComputerProgress(DeploymentProgressEventArgs e)
        {
            if (e.StatusEvent == DeploymentProgressEvent.StateChanged)
                HandleStateChanged("Computing hash codes for remote deployment content...");
            else if (e.StatusEvent == DeploymentProgressEvent.DownloadingContentManifests)
            {
                // This goes through HandleStateChanged rather than setting the label directly, so
                // it also hides OK and clears the transfer line.
                HandleStateChanged("Computing hash codes for remote deployment content - downloading content manifests...");
            }
            else if (e.StatusEvent == DeploymentProgressEvent.Executing && e.ConnectionProperties != null && !String.IsNullOrWhiteSpace(e.StatusSubItem))
                _statusLabel.Text = String.Format("Computing hash code for content '{0}' for remote server {1}", e.StatusSubItem, e.ConnectionProperties.GetDeploymentLocationName());
        }

        private void HandleMetadataPublisherProgress(DeploymentProgressEventArgs e)
        {
            // Passing ing as true yields, for example, "Deploying metadata..." in the default
            // modes and "Publishing App metadata..." in ExportApp mode.
            if (e.StatusEvent == DeploymentProgressEvent.StateChanged)
                HandleStateChanged(ModeMessage(true, false, null, " metadata..."));
            else if (e.StatusEvent == DeploymentProgressEvent.Executing)
                _statusLabel.Text = ModeMessage(true, false, null, " metadata...");
            else if (e.StatusEvent == DeploymentProgressEvent.UploadingContent)
            {
                // Falls back to the remote location name when the event carries no target device.
                var player = e.TargetDevice == null ? e.ConnectionProperties.GetDeploymentLocationName() : e.TargetDevice.Name;
                _itemTransferStatusLabel.Text = ModeMessage(true, false, null, " content - " + player);
            }
        }

        private void HandleExporterProgress(DeploymentProgressEventArgs e)
        {
            if (e.StatusEvent == DeploymentProgressEvent.StateChanged)
                HandleStateChanged(ModeMessage(true, false, null, "..."));
            else if (e.StatusEvent == DeploymentProgressEvent.Executing)
                _statusLabel.Text = ModeMessage(true, false, null, "...");
            else if (e.StatusEvent == DeploymentProgressEvent.UploadingContent)
                _itemTransferStatusLabel.Text = ModeMessage(true, false, null, " content.");
        }

        private void HandleProblemResolverProgress(DeploymentProgressEventArgs e)
        {
            if (e.StatusEvent == DeploymentProgressEvent.StateChanged)
                HandleStateChanged("Performing requested operations...");
        }

        private void HandleProblemFinderProgress(DeploymentProgressEventArgs e)
        {
            if (e.StatusEvent == DeploymentProgressEvent.StateChanged)
                HandleStateChanged(_publisher.IsExporting ? "Analyzing content..." : "Analyzing deployment content...");
            else if (e.StatusEvent == DeploymentProgressEvent.Executing)
            {
                // Executing events here need a TargetDevice, because its Name is read without a
                // null check.
                if (String.IsNullOrWhiteSpace(e.StatusSubItem))
                    _statusLabel.Text = String.Format("Analyzing content on player machine '{0}' for changes", e.TargetDevice.Name);
                else
                    _statusLabel.Text = String.Format("Analyzing content '{0}' on player machine '{1}' for changes", e.StatusSubItem,
                                                      e.TargetDevice.Name);
            }
        }

        private void HandleWebSignsProblemFinderProgress(DeploymentProgressEventArgs e)
        {
            if (e.StatusEvent == DeploymentProgressEvent.StateChanged)
                HandleStateChanged("Publishing signs.");
        }

        private void HandleCloudProblemFinderProgress(DeploymentProgressEventArgs e)
        {
            if (e.StatusEvent == DeploymentProgressEvent.StateChanged)
                HandleStateChanged("Analyzing deployment content...");
        }

        private void HandleCloudUploadProgress(DeploymentProgressEventArgs e)
        {
            if (e.StatusEvent == DeploymentProgressEvent.StateChanged)
                HandleStateChanged("Uploading deployments...");
        }

        /// <summary>
        /// Every phase change resets the shared status area: OK is hidden, the transfer line is
        /// cleared, and the caution or error colour goes back to the neutral control colour.
        /// </summary>
        private void HandleStateChanged(string message)
        {
            _okButton.Visible = false;
            _statusLabel.Text = message;
            _itemTransferStatusLabel.Text = String.Empty;
            _statusPanel.BackColor = SystemColors.Control;
        }

        private void Publisher_ProblemsFound(object sender, DeploymentProblemsFoundEventArgs e)
        {
            HandleProblemsFound(e);
        }

        private void HandleProblemsFound(DeploymentProblemsFoundEventArgs e)
        {
            // Because this is a constant true, someUsingDefaultBehavior becomes true as soon as
            // one row is added. With an empty problem list, everything after the loop is skipped
            // and only the cleared grid remains.
            const bool DoNotPersist = true;

            if (Disposing || IsDisposed || !IsHandleCreated)
                return;

            if (InvokeRequired)
            {
                BeginInvoke(new Action<DeploymentProblemsFoundEventArgs>(HandleProblemsFound), e);
                return;
            }

            var someUsingDefaultBehavior = false;

            // Rows are rebuilt in the order of e.DeploymentProblems. SaveProblemGrid relies on
            // that order, since the publisher receives one choice per row by position.
            _problemGrid.Rows.Clear();
            _itemTransferStatusLabel.Text = String.Empty;

            foreach (var p in e.DeploymentProblems)
            {
                var row = NewRowFromProblem(p, e.IsWebSign);
                _problemGrid.Rows.Add(row);
                someUsingDefaultBehavior |= DoNotPersist;
            }

            if (someUsingDefaultBehavior)
            {
                // A fatal batch shows the error without a Continue option, so only Close remains.
                if (e.FatalError)
                    DisplayError("Cannot deploy to any of the player machines. Check your network configuration or machine properties and deploy again.", false);
                else if (e.UserInterventionRequired)
                {
                    // With lower and ment set, the default modes read "...before the deployment
                    // can continue." and "...continue deployment.", while Export mode reads
                    // "export" because ment only affects the default modes.
                    _statusLabel.Text = ModeMessage(false, true, "Some content items need attention before the ", " can continue.", true)
                    + ModeMessage(false, true, "\nSelect an option for each item and click Resolve to continue ", ".", true);

                    _statusPanel.BackColor = UiUtil.CautionColor;

                    // The "always use these options" box is offered only for deployments, never
                    // for exports, and only when the publisher says the behaviour can be
                    // persisted.
                    if (!_publisher.IsExporting && _publisher.BehaviorCanBePersisted())
                        ShowBehaviorCheckBox();

                    _okButton.Visible = true;
                    _okButton.Focus();
                    _okButton.Text = "Resolve";
                    // The handler removes itself when clicked, so one click sends exactly one
                    // continuation.
                    _okButton.Click += OkButton_ClickBeforeResolved;
                }
                else
                {
                    // When no input is needed, the preselected options are sent to the publisher
                    // at once, and ContinueDeploy is not called here.
                    SaveProblemGrid();
                    _behaviorCheckBox.Visible = false;
                }
            }
        }

        private void Publisher_FileTransferProgress(object sender, DeploymentFileTransferProgressEventArgs e)
        {
            HandleFileTransferProgress(e);
        }

        private void HandleFileTransferProgress(DeploymentFileTransferProgressEventArgs e)
        {
            if (Disposing || IsDisposed || !IsHandleCreated)
                return;

            if (InvokeRequired)
            {
                BeginInvoke(new Action<DeploymentFileTransferProgressEventArgs>(HandleFileTransferProgress), e);
                return;
            }

            // Example: an upload of a.mp4 with CurrentFile 2, TotalFilesCount 5 and
            // PercentComplete 40 gives "Uploading a.mp4 (2 of 5): 40% complete". If IsComplete is
            // set, the ending becomes "...complete" instead. A percentage of 0 gives "...".
            var sb = new StringBuilder();

            sb.Append(e.Downloading ? "Downloading " : "Uploading ");
            sb.Append(e.FileName);

            if (e.TotalFilesCount > 0)
                sb.AppendFormat(" ({0} of {1})", e.CurrentFile, e.TotalFilesCount);

            var percentComplete = e.PercentComplete > 0 ? ": " + e.PercentComplete + "% complete" : "...";

            if (e.IsComplete)
                percentComplete = "...complete";

            sb.Append(percentComplete);

            // Turned on again on every update because HandleCompleted hides this label.
            _itemTransferStatusLabel.Visible = true;
            _itemTransferStatusLabel.Text = sb.ToString();
        }

        private void Publisher_Error(object sender, DeploymentErrorEventArgs e)
        {
            HandleError(e);
        }

        private void HandleError(DeploymentErrorEventArgs e)
        {
            if (Disposing || IsDisposed || !IsHandleCreated)
                return;

            if (InvokeRequired)
            {
                BeginInvoke(new Action<DeploymentErrorEventArgs>(HandleError), new object[] { e });
                return;
            }

            var errorMessage = String.Empty;

            // Only these three states produce a message here. Errors for individual machines
            // arrive through DeploymentComplete instead.
            switch (e.CurrentState)
            {
                case DeploymentState.ProblemResolver:

                    // In the default modes this reads "...If you still want to deploy the content,
                    // click Deploy.", because lower makes the mode word lower case.
                    errorMessage = ModeMessage(false, true, "There were errors during the problem resolution phase.\nReview each operation's status below. If you still want to ", " the content, click " + (_publisher.IsExporting ? "Export." : "Deploy."));
                    DisplayError(errorMessage, e.CanContinue);
                    break;

                case DeploymentState.MetadataPublisher:

                    // In the default modes ing and lower give "There were errors deploying the
                    // metadata."
                    errorMessage = ModeMessage(true, true, "There were errors ", " the metadata.\nReview each operation's status below.");
                    DisplayError(errorMessage, e.CanContinue);
                    break;

                case DeploymentState.Export:

                    errorMessage = ModeMessage(true, true, "There were errors ", ".\nReview each operation's status below.");
                    DisplayError(errorMessage, e.CanContinue);
                    break;

                default: break;
            }
        }

        private void Publisher_Completed(object sender, EventArgs e)
        {
            HandleCompleted(e);
        }

        private void HandleCompleted(EventArgs e)
        {
            if (Disposing || IsDisposed || !IsHandleCreated)
                return;

            if (InvokeRequired)
            {
                BeginInvoke(new Action<EventArgs>(HandleCompleted), new object[] { e });
                return;
            }

            // With the transfer line hidden, the status label is docked to fill the whole panel.
            _itemTransferStatusLabel.Visible = false;
            _statusLabel.Dock = DockStyle.Fill;

            if (!_hasDeploymentErrors)
            {
                // In Export mode this reads "Export was successful."
                _statusLabel.Text = _publisher.IsExporting ?
                    (ModeMessage(false, false, null, " was successful.")) :
                    "All deployments were successful.";

                _statusPanel.BackColor = UiUtil.OkColor;
            }
            else
            {
                _statusLabel.Text = "One or more deployments failed. Review each deployment's status below. ";
                _statusPanel.BackColor = UiUtil.CautionColor;
            }

            _okButton.Visible = false;
            // After completion the same button only closes the dialog, but its handler still calls
            // Cancel on the publisher first.
            _cancelButton.Text = "Close";
            _cancelButton.Focus();
        }

        #endregion

        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            // Closing here runs OnFormClosed, which saves the bounds and disposes the publisher.
            if (e.KeyCode == Keys.Escape)
                Close();
        }

        #region Data grid row from objects

        /// <summary>
        /// Builds a row whose two cells match the order of _deploymentItemColumn and
        /// _deploymentStatusColumn.
        /// </summary>
        private DataGridViewRow NewRowFromDeployment(string machineName, DeploymentError error, bool isWebSign)
        {
            // The Tag is null on success, so DeploymentGrid_CellClick shows a tooltip only for
            // failed rows.
            var row = new DataGridViewRow { Tag = error };

            var machineCell = new DataGridViewTextBoxCell();

            if (isWebSign)
                machineCell.Value = machineName + " (published signs)";
            else
                machineCell.Value = machineName;

            row.Cells.Add(machineCell);

            var statusCell = new DataGridViewTextBoxCell();

            if (error == null)
            {
                statusCell.Style.ForeColor = Color.Green;
                if (isWebSign)
                    statusCell.Value = "Publication succeeded";
                else
                    statusCell.Value = ModeMessage(false, false, null, " succeeded", true);
            }
            else
            {
                statusCell.Style.ForeColor = Color.Red;
                if (isWebSign)
                    statusCell.Value = "Publication failed";
                else
                    statusCell.Value = ModeMessage(false, false, null, " failed", true);
            }

            row.Cells.Add(statusCell);

            return row;
        }

        private void ShowBehaviorCheckBox()
        {
            _behaviorCheckBox.Visible = true;
        }

        /// <summary>
        /// Builds a row with four cells in the grid's column order: machine, source, problem and
        /// option. The option combo is later found again through _resolutionColumn.Index.
        /// </summary>
        private DataGridViewRow NewRowFromProblem(DeploymentProblemInfo problem, bool isWebSign)
        {
            var row = new DataGridViewRow { Tag = problem };

            var machineCell = new DataGridViewTextBoxCell();

            // The web sign path reads problem.Machine.Name without a null check. The other path
            // shows an empty cell when Machine is null.
            if (isWebSign)
                machineCell.Value = problem.Machine.Name + " (published signs)";
            else
                machineCell.Value = problem.Machine == null ? string.Empty : problem.Machine.Name;

            row.Cells.Add(machineCell);

            var sourceCell = new DataGridViewTextBoxCell();
            sourceCell.Value = problem.SourceText;
            row.Cells.Add(sourceCell);

            var descriptionCell = new DataGridViewTextBoxCell();
            descriptionCell.Value = problem.Description;
            row.Cells.Add(descriptionCell);

            // Severity bands decide the text colour: for example 2 shows black, 5 blue and 8 red.
            if (problem.Severity <= 3)
                descriptionCell.Style.ForeColor = Color.Black;
            else if (problem.Severity <= 7)
                descriptionCell.Style.ForeColor = Color.Blue;
            else
                descriptionCell.Style.ForeColor = Color.Red;

            var resolutionCell = new DataGridViewComboBoxCell();

            // With a single possible resolution there is no drop-down button, so the choice is
            // shown but cannot be changed.
            resolutionCell.DisplayStyle = problem.PossibleResolutions.Count() > 1 ? DataGridViewComboBoxDisplayStyle.DropDownButton : DataGridViewComboBoxDisplayStyle.Nothing;

            foreach (Type resolution in problem.PossibleResolutions)
            {
                var resolutionItem = GetProblemResolutionDisplayString(resolution);
                resolutionCell.Items.Add(resolutionItem);

            }
            // The cell's Value must equal one of the added item strings. It stays empty when
            // nothing is preselected, and SaveProblemGrid maps the text back to an index.
            var selectedValue = problem.SelectedResolution == null ? String.Empty : GetProblemResolutionDisplayString(problem.SelectedResolution);
            resolutionCell.Value = selectedValue;
            row.Cells.Add(resolutionCell);

            return row;
        }

        private void SetResolutionResultMessage(DataGridViewComboBoxCell cell, DeploymentProblemProgressEventArgs problemProgress)
        {
            string operationResult;
            Color foreColor;

            if (problemProgress.Success)
            {
                operationResult = problemProgress.Message;
                // A successful ignore shows in the normal text colour rather than green, which
                // keeps it apart from operations that changed something.
                foreColor = problemProgress.IsIgnoreResolution ? SystemColors.ControlText : Color.Green;
            }
            else
            {
                operationResult = "Error: " + problemProgress.Message;
                foreColor = Color.Red;
            }
            SetCellMessage(cell, operationResult, foreColor);
        }
        #endregion

        private void OkButton_ClickAfterResolved(object sender, EventArgs e)
        {
            // Detaches itself, so each DisplayError that allows continuing wires exactly one
            // continuation.
            _okButton.Click -= OkButton_ClickAfterResolved;
            _publisher.ContinueDeploy();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Deploy runs on a thread-pool task so that the dialog stays responsive. Every
            // publisher event it raises therefore arrives off the UI thread.
            Task.Run(() =>
                {
                    try
                    {
                        RegistryTweaks.CheckForCustomZalvatroCommonDataPath();
                        _publisher.Deploy();
                    }
                    catch (Exception ex)
                    {
                        // Exceptions from the background run are routed to ShowErrorMessage, which
                        // marshals to the UI thread before showing a message box.
                        ShowErrorMessage(ex);
                    }
                });

        }
        private void ShowErrorMessage(Exception ex)
        {
            // Without a handle nothing is shown, and a null exception is ignored.
            if (Disposing || IsDisposed || !IsHandleCreated)
            {
                return;
            }

            if (InvokeRequired)
            {
                BeginInvoke(new Action<Exception>(ShowErrorMessage), new object[] { ex });
            }
            else if (ex != null)
            {
                MessageBox.Show("An unexpected problem occurred:" + Environment.NewLine + ex.Message, "Unexpected Problem", MessageBoxButtons.OK);
            }
        }
        /// <summary>
        /// Persists the problem grid choices into the deployment publisher.
        /// </summary>
        private void SaveProblemGrid()
        {
            // Produces one entry per grid row in row order. Each entry is the zero-based index
            // into PossibleResolutions of the option whose display text equals the cell text, or
            // -1. Example: with resolutions A, B and C and the cell showing B's text, the entry is
            // 1; a blank cell gives -1.
            var choices = new List<int>(_problemGrid.Rows.Count);
            var row = 0;

            foreach (DataGridViewRow viewRow in _problemGrid.Rows)
            {
                var problem = (DeploymentProblemInfo)viewRow.Tag;
                var comboColumn = (DataGridViewComboBoxCell)viewRow.Cells[_resolutionColumn.Index];
                var value = (string)comboColumn.Value;

                // The -1 placeholder is replaced only when a matching name is found.
                choices.Add(-1);    // no resolution

                var choice = 0; // zero-based index of selected resolution
                foreach (var resolution in problem.PossibleResolutions)
                {
                    var resolutionName = GetProblemResolutionDisplayString(resolution);
                    // Matching is done by display text. If two resolutions share a resource
                    // string, the earlier index wins. A cell rewritten by SetCellMessage matches
                    // nothing and yields -1.
                    if (value == resolutionName)
                    {
                        choices[row] = choice;
                        break;
                    }

                    ++choice;
                }

                ++row;
            }

            _publisher.SetResolutions(choices);
        }

        private static string GetProblemResolutionDisplayString(Type resolution)
        {
            // ResourceManager.GetString returns null when the key has no entry in the resources.
            string resKey = _deploymentResolutionKeyPrefix + resolution.Name;
            return Properties.Resources.ResourceManager.GetString(resKey);
        }

        /// <summary>
        /// Locates a row in the problem grid with the given problem (found using reference equality)
        /// </summary>
        private DataGridViewRow FindRowByProblem(DeploymentProblemInfo problem)
        {
            DataGridViewRow retVal = null;
            foreach (DataGridViewRow row in _problemGrid.Rows)
            {
                if ((DeploymentProblemInfo)row.Tag == problem)
                {
                    retVal = row;
                    break;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Replaces the options with one message item before setting Value, so Value is always a
        /// member of Items. The cell also becomes read-only, with no drop-down.
        /// </summary>
        private void SetCellMessage(DataGridViewComboBoxCell cell, string message, Color foreColor)
        {
            cell.ReadOnly = true;
            cell.Items.Clear();
            cell.Items.Add(message);
            cell.Style.ForeColor = foreColor;
            cell.DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing;
            cell.Value = cell.Items[0];
        }


        private void OkButton_ClickBeforeResolved(object sender, EventArgs e)
        {
            // Detached first so that a second click cannot resolve twice. The checkbox is disabled
            // so that its state cannot change mid-resolution.
            _okButton.Click -= OkButton_ClickBeforeResolved;
            _behaviorCheckBox.Enabled = false;

            // Choices must reach the publisher before ContinueDeploy, because the resolver runs on
            // that continuation.
            SaveProblemGrid();

            if (_behaviorCheckBox.Checked)
                _publisher.PersistBehavior();

            _behaviorCheckBox.Visible = false;

            // In the hash phase the rows are removed. Later progress events for those problems
            // then find no row and are dropped.
            if (_publisher.CurrentState == DeploymentState.HashValueComputer)
                _problemGrid.Rows.Clear();

            _publisher.ContinueDeploy();
        }

        #region Settings management

        /// <summary>
        /// Load deploy dialog's size and position.
        /// </summary>
        private void LoadSettings()
        {
            // An empty rectangle means no bounds were saved, so the designer size and the
            // CenterParent start position stay in effect.
            var bounds = _userSettings.DeploymentDialogBounds;
            if (!bounds.IsEmpty)
                Bounds = bounds;
        }

        /// <summary>
        ///  Save deploy dialog's size and position.
        /// </summary>
        private void SaveSettings()
        {
            _userSettings.DeploymentDialogBounds = Bounds;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Bounds are saved before the base class runs, while the form still has its final
            // size.
            SaveSettings();

            if (_publisher != null)
            {
                _publisher.Completed -= Publisher_Completed;
                _publisher.Error -= Publisher_Error;
                _publisher.FileTransferProgress -= Publisher_FileTransferProgress;
                _publisher.ProblemsFound -= Publisher_ProblemsFound;
                _publisher.Progress -= Publisher_Progress;
                // Dispose checks IsDisposed, so this early disposal is not repeated when the form
                // itself is disposed.
                _publisher.Dispose();
            }
            base.OnFormClosed(e);
        }

        #endregion

        private void ProblemGrid_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // Only the source and problem columns show tooltips. A RowIndex of -1 is the header
            // row and is skipped.
            if ((e.ColumnIndex == _sourceColumn.Index) || (e.ColumnIndex == _problemColumn.Index))
            {
                if (e.RowIndex >= 0)
                {
                    ShowCellToolTip(e.ColumnIndex, e.RowIndex);
                }
            }
        }

        private void ShowCellToolTip(int columnIndex, int rowIndex)
        {
            var row = _problemGrid.Rows[rowIndex];
            var problem = row.Tag as DeploymentProblemInfo;
            if (problem != null)
            {
                // The show time is at least 5000 ms and grows by 18 ms per description character,
                // so a 400-character description stays for 7200 ms. The shown text is the clicked
                // cell's value, not necessarily the description.
                problemToolTip.AutoPopDelay = Math.Max(5000, problem.Description.Length * 18);

                var rectangle = _problemGrid.GetCellDisplayRectangle(columnIndex, rowIndex, false);
                var location = new Point(rectangle.Left, rectangle.Bottom);
                var title = (string)row.Cells[columnIndex].Value;
                problemToolTip.Show(title, _problemGrid, location, problemToolTip.AutoPopDelay);
            }
        }

        private void ProblemGrid_CellLeave(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex == _problemColumn.Index)
            {
                problemToolTip.Hide(_problemGrid);
            }
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            // Asks the publisher to stop before closing. The same path also serves as Close after
            // completion or after a fatal error.
            if (_publisher != null)
                _publisher.Cancel();
            Close();
        }

        private void DeploymentGrid_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if ((e.ColumnIndex == _deploymentStatusColumn.Index) && (e.RowIndex >= 0))
            {
                var error = _deploymentGrid.Rows[e.RowIndex].Tag as DeploymentError;
                if (error != null)
                {
                    // Sets the title on the shared tooltip object. The title remains in place for
                    // tooltips shown later from the problem grid.
                    problemToolTip.ToolTipTitle = ModeMessage(false, false, null, (" failed"), true);
                    var rectangle = _deploymentGrid.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false);
                    var location = new Point(rectangle.Left, rectangle.Bottom);
                    // Uses whatever AutoPopDelay was last set by ShowCellToolTip, or the tooltip's
                    // default delay.
                    problemToolTip.Show(error.ShortMessage, _deploymentGrid, location, problemToolTip.AutoPopDelay);
                }
            }
        }

        private void DeploymentGrid_CellLeave(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex == _deploymentStatusColumn.Index)
            {
                problemToolTip.Hide(_deploymentGrid);
            }
        }
        /// <summary>
        /// Paints the panel in the error colour. When continuing is allowed, OK becomes Continue
        /// and is wired to OkButton_ClickAfterResolved; otherwise only Close remains. Focus goes to
        /// the cancel button in both cases.
        /// </summary>
        private void DisplayError(string errorMessage, bool canContinue)
        {
            _statusLabel.Text = errorMessage;
            _statusPanel.BackColor = UiUtil.ErrorColor;
            _itemTransferStatusLabel.Text = String.Empty;

            if (canContinue)
            {
                _okButton.Text = "Continue";
                _okButton.Click += OkButton_ClickAfterResolved;
                _okButton.Visible = true;
            }
            else
            {
                _okButton.Visible = false;
                _cancelButton.Text = "Close";
            }
            _cancelButton.Focus();
        }

        #region Publisher Creation

        private static DeploymentPublisher CreateDeploymentPublisher(IDataProviderHelper dataHelper, string deploymentId, ILevel level, DeploymentOptions options, MachineDeploymentType[] originalDeploymentTypes, DeploymentMode mode)
        {
            // The four export modes get no app expander. All other modes expand apps through the
            // download service.
            IAppExpander appExpander = mode == DeploymentMode.Export ||
                                       mode == DeploymentMode.ExportApp ||
                                       mode == DeploymentMode.ExportCloudApp ||
                                       mode == DeploymentMode.ExportConfigurableCloudApp
                                           ? null
                                           : new DeploymentAppExpander(true, Settings.DownloadService);

            // Builder and ContentChecker are set through the initializer, so they are in place
            // before OnLoad calls Deploy.
            return new DeploymentPublisher(dataHelper, deploymentId, level, Settings.DownloadService, options, null, originalDeploymentTypes, mode)
            {
                Builder = new DeploymentDataBuilder(dataHelper)
                {
                    AppExpander = appExpander
                },
                ContentChecker = new UnsupportedContentChecker()
            };
        }
        #endregion

        /// <summary>
        /// Constructs proper messaging based on dialog's publish/deploy/export mode.
        /// This message is typically combined with other messages and overrides.
        /// </summary>
        /// <param name="ing">Format message string ending current operation ending with 'ing' (e.g., 'Publishing...') (lower case variants of method request corrected as well).</param>
        /// <param name="prefix">Message prefix, null when prefix not used/desired.</param>
        /// <param name="suffix">Message suffix, null when suffix not used/desired.</param>
        /// <param name="ment">Format message string ending current operation ending with 'ment' (e.g., 'Deployment...')</param>
        /// <param name="lower">Convert the full message to lower case.</param>
        private string ModeMessage(bool ing, bool lower, string prefix, string suffix, bool ment = false)
        {
            // Traces: default mode with ing gives "Deploying", and with ment gives "Deployment",
            // since ment cancels ing. SignPublish with ing gives "Publishing". The app modes add
            // "ing" before " App" and then clear ing so the suffix is not added twice. lower is
            // applied last, and null prefix or suffix adds nothing.
            string message = null;

            if (_publisher.Mode == DeploymentMode.SignPublish)
            {
                message = "Publish";
            }
            else if (_publisher.Mode == DeploymentMode.Export)
            {
                message = "Export";
            }
            else if (_publisher.Mode == DeploymentMode.ExportApp)
            {
                message = "Publish" +
                    (ing ? "ing" : "") +
                    " App";
                ing = false;
            }
            else if (_publisher.Mode == DeploymentMode.ExportCloudApp)
            {
                message = "Publish" +
                    (ing ? "ing" : "") +
                    " Cloud App";
                ing = false;
            }
            else if (_publisher.Mode == DeploymentMode.ExportConfigurableCloudApp)
            {
                message = "Publish" +
                    (ing ? "ing" : "") +
                    " Cloud Appmaker";
                ing = false;
            }
            else
            {
                message = "Deploy" + (ment ? "ment" : "");
                if (ment)
                    ing = false;
            }

            if (ing) message += "ing";
            if (lower) message = message.ToLower();

            return prefix + message + suffix;
        }

        #region Disposal

        /// <summary>
        /// The publisher is disposed here only if OnFormClosed has not already disposed it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && _publisher != null && !_publisher.IsDisposed)
                _publisher.Dispose();

            if (disposing && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// AcceptButton points at OK, so Enter runs whichever Click handler is attached at that
        /// moment. The cancel button's DialogResult also closes a modal dialog after its handler
        /// runs.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            _cancelButton = new Button();
            _okButton = new Button();
            _statusLabel = new Label();
            _problemGrid = new DataGridView();
            _machineColumn = new DataGridViewTextBoxColumn();
            _sourceColumn = new DataGridViewTextBoxColumn();
            _problemColumn = new DataGridViewTextBoxColumn();
            _resolutionColumn = new DataGridViewComboBoxColumn();
            problemToolTip = new ToolTip(components);
            _behaviorCheckBox = new CheckBox();
            _statusPanel = new Panel();
            _itemTransferStatusLabel = new Label();
            _deploymentGrid = new DataGridView();
            _deploymentItemColumn = new DataGridViewTextBoxColumn();
            _deploymentStatusColumn = new DataGridViewTextBoxColumn();
            _splitContainer = new SplitContainer();
            ((ISupportInitialize)_problemGrid).BeginInit();
            _statusPanel.SuspendLayout();
            ((ISupportInitialize)_deploymentGrid).BeginInit();
            ((ISupportInitialize)_splitContainer).BeginInit();
            _splitContainer.Panel1.SuspendLayout();
            _splitContainer.Panel2.SuspendLayout();
            _splitContainer.SuspendLayout();
            SuspendLayout();
            // 
            // _cancelButton
            // 
            _cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _cancelButton.DialogResult = DialogResult.Cancel;
            _cancelButton.Location = new Point(472, 439);
            _cancelButton.Name = "_cancelButton";
            _cancelButton.Size = new Size(75, 23);
            _cancelButton.TabIndex = 2;
            _cancelButton.Text = "Cancel";
            _cancelButton.UseVisualStyleBackColor = true;
            _cancelButton.Click += CancelButton_Click;
            // 
            // _okButton
            // 
            _okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _okButton.Location = new Point(391, 439);
            _okButton.Name = "_okButton";
            _okButton.Size = new Size(75, 23);
            _okButton.TabIndex = 1;
            _okButton.Text = "OK";
            _okButton.UseVisualStyleBackColor = true;
            // 
            // _statusLabel
            // 
            _statusLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            _statusLabel.BackColor = Color.Transparent;
            _statusLabel.Location = new Point(0, 0);
            _statusLabel.Name = "_statusLabel";
            _statusLabel.Size = new Size(536, 28);
            _statusLabel.TabIndex = 0;
            _statusLabel.Text = "Status Label";
            _statusLabel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // _problemGrid
            // 
            _problemGrid.AllowUserToAddRows = false;
            _problemGrid.AllowUserToDeleteRows = false;
            _problemGrid.AllowUserToResizeRows = false;
            _problemGrid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _problemGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            _problemGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            _problemGrid.Columns.AddRange(new DataGridViewColumn[] { _machineColumn, _sourceColumn, _problemColumn, _resolutionColumn });
            _problemGrid.Location = new Point(0, 0);
            _problemGrid.MultiSelect = false;
            _problemGrid.Name = "_problemGrid";
            _problemGrid.RowHeadersVisible = false;
            _problemGrid.RowTemplate.Height = 24;
            _problemGrid.SelectionMode = DataGridViewSelectionMode.CellSelect;
            _problemGrid.ShowCellToolTips = false;
            _problemGrid.ShowEditingIcon = false;
            _problemGrid.Size = new Size(537, 176);
            _problemGrid.TabIndex = 0;
            _problemGrid.CellClick += ProblemGrid_CellClick;
            _problemGrid.CellLeave += ProblemGrid_CellLeave;
            // 
            // _machineColumn
            // 
            _machineColumn.HeaderText = "Channel";
            _machineColumn.Name = "_machineColumn";
            _machineColumn.ReadOnly = true;
            _machineColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
            // 
            // _sourceColumn
            // 
            _sourceColumn.HeaderText = "Content";
            _sourceColumn.Name = "_sourceColumn";
            _sourceColumn.ReadOnly = true;
            _sourceColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
            // 
            // _problemColumn
            // 
            _problemColumn.HeaderText = "Status";
            _problemColumn.Name = "_problemColumn";
            _problemColumn.ReadOnly = true;
            _problemColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
            // 
            // _resolutionColumn
            // 
            _resolutionColumn.HeaderText = "Option";
            _resolutionColumn.Name = "_resolutionColumn";
            // 
            // _behaviorCheckBox
            // 
            _behaviorCheckBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            _behaviorCheckBox.AutoSize = true;
            _behaviorCheckBox.Location = new Point(10, 443);
            _behaviorCheckBox.Margin = new Padding(2);
            _behaviorCheckBox.Name = "_behaviorCheckBox";
            _behaviorCheckBox.Size = new Size(245, 17);
            _behaviorCheckBox.TabIndex = 0;
            _behaviorCheckBox.Text = "&Always deploy this content using these options";
            _behaviorCheckBox.UseVisualStyleBackColor = true;
            // 
            // _statusPanel
            // 
            _statusPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            _statusPanel.BorderStyle = BorderStyle.FixedSingle;
            _statusPanel.Controls.Add(_itemTransferStatusLabel);
            _statusPanel.Controls.Add(_statusLabel);
            _statusPanel.Location = new Point(10, 10);
            _statusPanel.Margin = new Padding(2);
            _statusPanel.Name = "_statusPanel";
            _statusPanel.Size = new Size(538, 56);
            _statusPanel.TabIndex = 0;
            // 
            // _itemTransferStatusLabel
            // 
            _itemTransferStatusLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            _itemTransferStatusLabel.BackColor = Color.Transparent;
            _itemTransferStatusLabel.Location = new Point(0, 28);
            _itemTransferStatusLabel.Name = "_itemTransferStatusLabel";
            _itemTransferStatusLabel.Size = new Size(536, 28);
            _itemTransferStatusLabel.TabIndex = 1;
            _itemTransferStatusLabel.Text = "Item Transfer Label";
            _itemTransferStatusLabel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // _deploymentGrid
            // 
            _deploymentGrid.AllowUserToAddRows = false;
            _deploymentGrid.AllowUserToDeleteRows = false;
            _deploymentGrid.AllowUserToResizeRows = false;
            _deploymentGrid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _deploymentGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            _deploymentGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            _deploymentGrid.Columns.AddRange(new DataGridViewColumn[] { _deploymentItemColumn, _deploymentStatusColumn });
            _deploymentGrid.Location = new Point(0, 0);
            _deploymentGrid.MultiSelect = false;
            _deploymentGrid.Name = "_deploymentGrid";
            _deploymentGrid.RowHeadersVisible = false;
            _deploymentGrid.RowTemplate.Height = 24;
            _deploymentGrid.SelectionMode = DataGridViewSelectionMode.CellSelect;
            _deploymentGrid.ShowCellToolTips = false;
            _deploymentGrid.ShowEditingIcon = false;
            _deploymentGrid.Size = new Size(537, 176);
            _deploymentGrid.TabIndex = 0;
            _deploymentGrid.CellClick += DeploymentGrid_CellClick;
            _deploymentGrid.CellLeave += DeploymentGrid_CellLeave;
            // 
            // _deploymentItemColumn
            // 
            _deploymentItemColumn.HeaderText = "Channel";
            _deploymentItemColumn.Name = "_deploymentItemColumn";
            _deploymentItemColumn.ReadOnly = true;
            // 
            // _deploymentStatusColumn
            // 
            _deploymentStatusColumn.HeaderText = "Status";
            _deploymentStatusColumn.Name = "_deploymentStatusColumn";
            _deploymentStatusColumn.ReadOnly = true;
            // 
            // _splitContainer
            // 
            _splitContainer.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _splitContainer.Location = new Point(10, 71);
            _splitContainer.Name = "_splitContainer";
            _splitContainer.Orientation = Orientation.Horizontal;
            _splitContainer.Panel1.Controls.Add(_problemGrid);
            _splitContainer.Panel2.Controls.Add(_deploymentGrid);
            _splitContainer.Size = new Size(537, 362);
            _splitContainer.SplitterDistance = 181;
            _splitContainer.TabIndex = 53;
            // 
            // DeploymentDialog
            // 
            AcceptButton = _okButton;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = _cancelButton;
            ClientSize = new Size(559, 474);
            Controls.Add(_splitContainer);
            Controls.Add(_statusPanel);
            Controls.Add(_behaviorCheckBox);
            Controls.Add(_okButton);
            Controls.Add(_cancelButton);
            Icon = Properties.Resources.ContentManagerClient;
            MaximizeBox = false;
            Name = "DeploymentDialog";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Deploy";
            ((ISupportInitialize)_problemGrid).EndInit();
            _statusPanel.ResumeLayout(false);
            ((ISupportInitialize)_deploymentGrid).EndInit();
            _splitContainer.Panel1.ResumeLayout(false);
            _splitContainer.Panel2.ResumeLayout(false);
            ((ISupportInitialize)_splitContainer).EndInit();
            _splitContainer.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}

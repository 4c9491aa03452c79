/*
 * Shows a window that runs one deployment, export or publish job through a DeploymentPublisher and
 * reports on it while it runs. The constructor builds the publisher and subscribes to its events,
 * and OnLoad starts Deploy on a thread-pool task. Because of that, each event handler first moves
 * itself onto the UI thread with BeginInvoke and drops the message once the form is closing.
 * Progress events update two status labels, ProblemsFound fills the upper grid with one row and
 * one resolution combo box per problem, and DeploymentComplete adds one row per machine to the
 * lower grid. When the user must choose, the OK button becomes Resolve: its click sends the chosen
 * resolution indexes back through SetResolutions and resumes the run with ContinueDeploy.
 * ModeMessage builds most of the visible text, so the wording follows the publisher's mode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;
using ContentManager.UI.Properties;
using ContentManager.UI.Utilities;
using ContentManager.Util;
using ZalvaTro.Contracts;
using ZalvaTro.Deploy;
using ZalvaTro.Deploy.Apps;
using ZalvaTro.Deploy.DeploymentProblems;
using ZALVATRO.ContentManagerShared.NetworkMonitor;

namespace ContentManager.UI.Deployment
{
    /// <summary>
    /// Represents the dialog that is displayed during a deployment.
    /// </summary>
    public class DeploymentDialog : Form
    {
        /// <summary>
        /// Resource keys for resolution display strings are this prefix plus the resolution type's
        /// Name. For example, a type named SomeResolution is looked up as
        /// "deployment_resolution_SomeResolution".
        /// </summary>
        private const string _deploymentResolutionKeyPrefix = "deployment_resolution_";

        /// <summary>
        /// Created once in the constructor and shared by every handler. It is disposed in
        /// OnFormClosed, and Dispose only disposes it again if it is not already disposed.
        /// </summary>
        private readonly DeploymentPublisher _publisher;
        /// <summary>
        /// Only ever switched on, by HandleDeploymentComplete when any machine reports an error.
        /// HandleCompleted reads it to choose between the success and failure summaries.
        /// </summary>
        private bool _hasDeploymentErrors;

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
        /// <summary>
        /// Combo box column whose cells list the display strings of a problem's possible
        /// resolutions. SaveProblemGrid maps the chosen string back to an index.
        /// </summary>
        private DataGridViewComboBoxColumn _resolutionColumn;
        private DataGridView _deploymentGrid;
        private DataGridViewTextBoxColumn _deploymentItemColumn;
        private DataGridViewTextBoxColumn _deploymentStatusColumn;
        private Label _itemTransferStatusLabel;
        private SplitContainer _splitContainer;

        /// <summary>
        /// Initializes a new instance of the DeploymentDialog class.
        /// </summary>
        /// <param name="dataHelper">The IDataProviderHelper instance to use for the deployment.</param>
        /// <param name="deploymentId">The ID to use to identify the deployment.</param>
        /// <param name="level">The level to deploy.</param>
        /// <param name="options">The deployment options.</param>
        /// <param name="originalDeploymentTypes">The machine types of the machines originally on the level being deployed.</param>
        /// <param name="mode">Specifies whether the tool is deploying or exporting.</param>
        public DeploymentDialog(IDataProviderHelper dataHelper, string deploymentId, ILevel level, DeploymentOptions options, MachineDeploymentType[] originalDeploymentTypes, DeploymentMode mode)
        {
            // The designer controls must exist before the lines below set their text or
            // visibility.
            InitializeComponent();

            _behaviorCheckBox.Visible = false;
            _statusLabel.Text = "Processing files.";
            _itemTransferStatusLabel.Text = string.Empty;

            // The publisher is built before any handler is attached. Deploy is not called until
            // OnLoad, so no event can arrive before these subscriptions are in place.
            _publisher = CreateDeploymentPublisher(dataHelper, deploymentId, level, options, originalDeploymentTypes, mode);
            _publisher.Completed += Publisher_Completed;
            _publisher.Error += Publisher_Error;
            _publisher.FileTransferProgress += Publisher_FileTransferProgress;
            _publisher.ProblemsFound += Publisher_ProblemsFound;
            _publisher.Progress += Publisher_Progress;
            _publisher.DeploymentComplete += Publisher_DeploymentComplete;
            _publisher.ProblemProgress += Publisher_ProblemProgress;

            // With ing, lower and ment all false and no prefix or suffix, the title is just the
            // bare verb: for example "Deploy" in normal mode, "Export" for a player cache export,
            // or "Publish Cloud App" for a cloud app.
            this.Text = ModeMessage(false, false, null, null, false);
            // The two cloud modes list cloud items rather than player machines, so both grids
            // rename their first column.
            if (_publisher.Mode == DeploymentMode.CloudApp)
            {
                _machineColumn.HeaderText = "Cloud App";
                _deploymentItemColumn.HeaderText = "Cloud App";
            }
            else if (_publisher.Mode == DeploymentMode.CloudApps)
            {
                _machineColumn.HeaderText = "Cloud Appmaker";
                _deploymentItemColumn.HeaderText = "Cloud Appmaker";
            }

            // Restores the saved window bounds after InitializeComponent has set the default size.
            LoadSettings();
            KeyDown += Form_KeyDown;
        }

        #region Deployment state changed event handling

        private void Publisher_ProblemProgress(object sender, DeploymentProblemProgressEventArgs e)
        {
            HandleProblemProgress(e);
        }

        /// <summary>
        /// Runs once a problem's resolution is under way. Rows are matched by the
        /// DeploymentProblemInfo stored in each row's Tag. Only 100 percent shows the final result;
        /// any other value shows an orange "In progress...".
        /// </summary>
        private void HandleProblemProgress(DeploymentProblemProgressEventArgs e)
        {
            // The dialog calling BeginInvoke() and putting this into the dialog's thread message queue
            // is being a little aggressive. We need to worry less about getting every single message
            // to the dialog. If the dialog is disposed or shutting down, all of the messages will be ignored and
            // an exception will be thrown.
            if (Disposing || IsDisposed || !IsHandleCreated) return;

            if (InvokeRequired)
            {
                BeginInvoke(new Action<DeploymentProblemProgressEventArgs>(HandleProblemProgress), e);
                return;
            }

            var row = FindRowByProblem(e.Problem);
            // The row can be missing, for example after OkButton_ClickBeforeResolved has cleared
            // the grid. The event is then ignored.
            if (row != null)
            {
                var resolutionCell = (DataGridViewComboBoxCell)row.Cells[_resolutionColumn.Index];
                if (e.PercentComplete == 100)
                {
                    SetResolutionResultMessage(resolutionCell, e);
                }
                else
                {
                    SetCellMessage(resolutionCell, "In progress...", Color.Orange);
                }
            }
        }

        private void Publisher_DeploymentComplete(object sender, DeploymentCompleteEventArgs e)
        {
            HandleDeploymentComplete(e);
        }

        /// <summary>
        /// Called once per machine (or per sign publication) as it finishes.
        /// </summary>
        private void HandleDeploymentComplete(DeploymentCompleteEventArgs e)
        {
            // The dialog calling BeginInvoke() and putting this into the dialog's thread message queue
            // is being a little aggressive. We need to worry less about getting every single message
            // to the dialog. If the dialog is disposed or shutting down, all of the messages will be ignored and
            // an exception will be thrown.
            if (Disposing || IsDisposed || !IsHandleCreated) return;

            if (InvokeRequired)
            {
                BeginInvoke(new Action<DeploymentCompleteEventArgs>(HandleDeploymentComplete), e);
                return;
            }

            // The flag is OR-ed rather than assigned, so one failed machine keeps it set for the
            // rest of the run.
            _hasDeploymentErrors |= (e.Error != null);

            var row = NewRowFromDeployment(e.Machine.Name, e.Error, e.IsWebSign);

            _deploymentGrid.Rows.Add(row);
        }

        private void Publisher_Progress(object sender, DeploymentProgressEventArgs e)
        {
            HandleProgress(e);
        }

        /// <summary>
        /// Routes each progress event to a handler for the publisher's current phase. States not
        /// listed in the switch are ignored.
        /// </summary>
        private void HandleProgress(DeploymentProgressEventArgs e)
        {
            // The dialog calling BeginInvoke() and putting this into the dialog's thread message queue
            // is being a little aggressive. We need to worry less about getting every single message
            // to the dialog. If the dialog is disposed or shutting down, all of the messages will be ignored and
            // an exception will be thrown.
            if (Disposing || IsDisposed || !IsHandleCreated) return;

            if (InvokeRequired)
            {
                BeginInvoke(new Action<DeploymentProgressEventArgs>(HandleProgress), e);
                return;
            }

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
                case DeploymentState.Exporter:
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
                case DeploymentState.CloudUploader:
                    HandleCloudUploadProgress(e);
                    break;
                case DeploymentState.WebSignsProblemFinder:
                    HandleWebSignsProblemFinderProgress(e);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// For the remote upload phase, Starting resets the panel. Every other event is formatted
        /// with the location name from ConnectionProperties.
        /// </summary>
        private void HandleRemoteServerUploaderProgress(DeploymentProgressEventArgs e)
        {
            var messages = new Dictionary<DeploymentProgressEvent, string>()
            {
                { DeploymentProgressEvent.Connecting, "Connecting to '{0}'..." },
                { DeploymentProgressEvent.Connected, "Connected to '{0}'. Reading content repository..." },
                { DeploymentProgressEvent.Uploading, "Uploading content files to '{0}'..." },
                { DeploymentProgressEvent.DeployingManifests, "Deploying manifests to '{0}'..." },
                { DeploymentProgressEvent.DeployingVolume, "Committing content upload to '{0}'..." },
            };

            if (e.StatusEvent == DeploymentProgressEvent.Starting)
            {
                HandleStateChanged("Deploying to remote servers...");
            }
            else
            {
                // The indexer throws KeyNotFoundException for any StatusEvent besides Starting
                // that is not one of the five keys above. ConnectionProperties must also be
                // non-null here.
                _statusLabel.Text = string.Format(messages[e.StatusEvent], e.ConnectionProperties.GetDeploymentLocationName());
            }
        }

        private void HandleHashValueComputerProgress(DeploymentProgressEventArgs e)
        {
            if (e.StatusEvent == DeploymentProgressEvent.Starting)
            {
                HandleStateChanged("Computing hash codes for remote deployment content...");
            }
            else if (e.StatusEvent == DeploymentProgressEvent.UpdatingManifests)
            {
                HandleStateChanged("Computing hash codes for remote deployment content - downloading content manifests...");
            }
            else if (e.StatusEvent == DeploymentProgressEvent.Processing && e.ConnectionProperties != null && !string.IsNullOrWhiteSpace(e.StatusSubItem))
            {
                _statusLabel.Text = string.Format("Computing hash code for content '{0}' for remote server {1}", e.StatusSubItem, e.ConnectionProperties.GetDeploymentLocationName());
            }
        }

        /// <summary>
        /// In deploy mode this shows "Deploying metadata...". In the app and cloud modes
        /// ModeMessage moves the "ing" into the verb, giving for example "Publishing App
        /// metadata...".
        /// </summary>
        private void HandleMetadataPublisherProgress(DeploymentProgressEventArgs e)
        {
            if (e.StatusEvent == DeploymentProgressEvent.Starting)
            {
                HandleStateChanged(ModeMessage(true, false, null, " metadata..."));
            }
            else if (e.StatusEvent == DeploymentProgressEvent.Processing)
            {
                _statusLabel.Text = ModeMessage(true, false, null, " metadata...");
            }
            else if (e.StatusEvent == DeploymentProgressEvent.Uploading)
            {
                // When no target device is given, the upload is named after the connection's
                // location instead. In that case ConnectionProperties must be set.
                var deviceName = (e.TargetDevice == null) ? e.ConnectionProperties.GetDeploymentLocationName() : e.TargetDevice.Name;
                _itemTransferStatusLabel.Text = ModeMessage(true, false, null, " content - " + deviceName);
            }
        }

        /// <summary>
        /// Uses the same wording scheme as the metadata phase, but with no noun. In export mode
        /// Starting shows "Exporting..." and Uploading shows "Exporting content.".
        /// </summary>
        private void HandleExporterProgress(DeploymentProgressEventArgs e)
        {
            if (e.StatusEvent == DeploymentProgressEvent.Starting)
            {
                HandleStateChanged(ModeMessage(true, false, null, "..."));
            }
            else if (e.StatusEvent == DeploymentProgressEvent.Processing)
            {
                _statusLabel.Text = ModeMessage(true, false, null, "...");
            }
            else if (e.StatusEvent == DeploymentProgressEvent.Uploading)
            {
                _itemTransferStatusLabel.Text = ModeMessage(true, false, null, " content.");
            }
        }

        private void HandleProblemResolverProgress(DeploymentProgressEventArgs e)
        {
            if (e.StatusEvent == DeploymentProgressEvent.Starting)
            {
                HandleStateChanged("Performing requested operations...");
            }
        }

        /// <summary>
        /// Processing events dereference TargetDevice, so the publisher must supply a device for
        /// them. The sub-item name is included only when it is not blank.
        /// </summary>
        private void HandleProblemFinderProgress(DeploymentProgressEventArgs e)
        {
            if (e.StatusEvent == DeploymentProgressEvent.Starting)
            {
                HandleStateChanged(_publisher.IsExporting ? "Analyzing content..." : "Analyzing deployment content...");
            }
            else if (e.StatusEvent == DeploymentProgressEvent.Processing)
            {
                if (string.IsNullOrWhiteSpace(e.StatusSubItem))
                {
                    _statusLabel.Text = string.Format("Analyzing content on player machine '{0}' for changes", e.TargetDevice.Name);
                }
                else
                {
                    _statusLabel.Text = string.Format("Analyzing content '{0}' on player machine '{1}' for changes", e.StatusSubItem, e.TargetDevice.Name);
                }
            }
        }

        private void HandleWebSignsProblemFinderProgress(DeploymentProgressEventArgs e)
        {
            if (e.StatusEvent == DeploymentProgressEvent.Starting)
            {
                HandleStateChanged("Publishing signs.");
            }
        }

        private void HandleCloudProblemFinderProgress(DeploymentProgressEventArgs e)
        {
            if (e.StatusEvent == DeploymentProgressEvent.Starting)
            {
                HandleStateChanged("Analyzing deployment content...");
            }
        }

        private void HandleCloudUploadProgress(DeploymentProgressEventArgs e)
        {
            if (e.StatusEvent == DeploymentProgressEvent.Starting)
            {
                HandleStateChanged("Uploading deployments...");
            }
        }

        /// <summary>
        /// Shared reset done at the start of each phase. It hides OK, clears the per-file line and
        /// returns the panel to the neutral colour, so caution or error colours from an earlier
        /// phase do not linger.
        /// </summary>
        private void HandleStateChanged(string message)
        {
            _okButton.Visible = false;
            _statusLabel.Text = message;
            _itemTransferStatusLabel.Text = string.Empty;
            _statusPanel.BackColor = SystemColors.Control;
        }

        private void Publisher_ProblemsFound(object sender, DeploymentProblemsFoundEventArgs e)
        {
            HandleProblemsFound(e);
        }

        /// <summary>
        /// Replaces the whole problem grid with the problems of the current round. It then either
        /// reports a fatal error, asks the user to pick resolutions, or saves the preset
        /// resolutions straight away.
        /// </summary>
        private void HandleProblemsFound(DeploymentProblemsFoundEventArgs e)
        {
            var everythingIsPciCompliant = true;

            // The dialog calling BeginInvoke() and putting this into the dialog's thread message queue
            // is being a little aggressive. We need to worry less about getting every single message
            // to the dialog. If the dialog is disposed or shutting down, all of the messages will be ignored and
            // an exception will be thrown.
            if (Disposing || IsDisposed || !IsHandleCreated) return;

            if (InvokeRequired)
            {
                BeginInvoke(new Action<DeploymentProblemsFoundEventArgs>(HandleProblemsFound), e);
                return;
            }

            var problemsFoundInAppsOrWebsigns = false;

            // Clearing first means a later round of problems replaces the earlier rows instead of
            // adding to them.
            _problemGrid.Rows.Clear();
            _itemTransferStatusLabel.Text = string.Empty;

            foreach (var problem in e.DeploymentProblems)
            {
                var row = NewRowFromProblem(problem, e.IsWebSign);

                _problemGrid.Rows.Add(row);

                // The flag ends up true as soon as one row is added. With an empty problem list,
                // none of the handling below runs.
                problemsFoundInAppsOrWebsigns |= everythingIsPciCompliant;
            }

            if (problemsFoundInAppsOrWebsigns)
            {
                // FatalError is checked first, so it wins even when user intervention is also
                // flagged.
                if (e.FatalError)
                {
                    DisplayError("Cannot deploy to any of the player machines. Check your network configuration or machine properties and deploy again.", false);
                }
                else if (e.UserInterventionRequired)
                {
                    // In deploy mode the two parts read "Some content items need attention before
                    // the deployment can continue." and "\nSelect an option for each item and
                    // click Resolve to continue deployment.".
                    _statusLabel.Text = ModeMessage(false, true, "Some content items need attention before the ", " can continue.", true) + ModeMessage(false, true, "\nSelect an option for each item and click Resolve to continue ", ".", true);
                    _statusPanel.BackColor = UiUtil.CautionColor;

                    if (!_publisher.IsExporting && _publisher.BehaviorCanBePersisted())
                    {
                        ShowBehaviorCheckBox();
                    }

                    _okButton.Visible = true;
                    _okButton.Focus();
                    _okButton.Text = "Resolve";
                    // Subscribed here and removed again inside the handler, so each problem round
                    // has exactly one Resolve handler and repeated rounds do not stack up.
                    _okButton.Click += OkButton_ClickBeforeResolved;
                }
                else
                {
                    // With no user choice needed, the resolutions already selected in each row are
                    // sent to the publisher at once.
                    SaveProblemGrid();
                    _behaviorCheckBox.Visible = false;
                }
            }
        }

        private void Publisher_FileTransferProgress(object sender, DeploymentFileTransferProgressEventArgs e)
        {
            HandleFileTransferProgress(e);
        }

        /// <summary>
        /// Formats a single-line file transfer status. For example, uploading "a.mp4" as file 2 of
        /// 5 at 40 percent gives "Uploading a.mp4 (2 of 5): 40% complete". When IsComplete is set,
        /// the tail becomes "...complete".
        /// </summary>
        private void HandleFileTransferProgress(DeploymentFileTransferProgressEventArgs e)
        {
            // The dialog calling BeginInvoke() and putting this into the dialog's thread message queue
            // is being a little aggressive. We need to worry less about getting every single message
            // to the dialog. If the dialog is disposed or shutting down, all of the messages will be ignored and
            // an exception will be thrown.
            if (Disposing || IsDisposed || !IsHandleCreated) return;

            if (InvokeRequired)
            {
                BeginInvoke(new Action<DeploymentFileTransferProgressEventArgs>(HandleFileTransferProgress), e);
                return;
            }

            var message = new StringBuilder();
            message.Append(e.Downloading ? "Downloading " : "Uploading ");
            message.Append(e.FileName);

            // A zero or negative total leaves out the "(n of m)" part.
            if (e.TotalFilesCount > 0)
            {
                message.AppendFormat(" ({0} of {1})", e.CurrentFile, e.TotalFilesCount);
            }

            var percentComplete = (e.PercentComplete > 0) ? ": " + e.PercentComplete + "% complete" : "...";
            if (e.IsComplete)
            {
                percentComplete = "...complete";
            }
            message.Append(percentComplete);

            _itemTransferStatusLabel.Visible = true;
            _itemTransferStatusLabel.Text = message.ToString();
        }

        private void Publisher_Error(object sender, DeploymentErrorEventArgs e)
        {
            HandleError(e);
        }

        // This method is only called from one place, the Publisher_Error event, and it handles 3 separate error states
        private void HandleError(DeploymentErrorEventArgs e)
        {
            // The dialog calling BeginInvoke() and putting this into the dialog's thread message queue
            // is being a little aggressive. We need to worry less about getting every single message
            // to the dialog. If the dialog is disposed or shutting down, all of the messages will be ignored and
            // an exception will be thrown.
            if (Disposing || IsDisposed || !IsHandleCreated) return;

            if (InvokeRequired)
            {
                BeginInvoke(new Action<DeploymentErrorEventArgs>(HandleError), e);
                return;
            }

            var errorMessage = string.Empty;
            
            // Only the three phases below produce a message. Errors in any other state are not
            // shown here.
            switch (e.CurrentState)
            {
                case (DeploymentState.ProblemResolver):
                    // Outside export mode this reads "...If you still want to deploy the content,
                    // click Deploy.". ModeMessage lowercases its own verb, but the button name
                    // stays capitalised.
                    errorMessage = ModeMessage(false, true, "There were errors during the problem resolution phase.\nReview each operation's status below. If you still want to ", " the content, click " + (_publisher.IsExporting ? "Export." : "Deploy."));
                    DisplayError(errorMessage, e.CanContinue);
                    break;
                case (DeploymentState.MetadataPublisher):
                    // ing and lower together give text such as "There were errors deploying the
                    // metadata." or "There were errors exporting the metadata.".
                    errorMessage = ModeMessage(true, true, "There were errors ", " the metadata.\nReview each operation's status below.");
                    DisplayError(errorMessage, e.CanContinue);
                    break;
                case (DeploymentState.Exporter):
                    errorMessage = ModeMessage(true, true, "There were errors ", ".\nReview each operation's status below.");
                    DisplayError(errorMessage, e.CanContinue);
                    break;
                default:
                    break;
            }
        }

        private void Publisher_Completed(object sender, EventArgs e)
        {
            HandleCompleted(e);
        }

        /// <summary>
        /// Shows the final summary once the publisher finishes. _hasDeploymentErrors has been built
        /// up by earlier DeploymentComplete messages, which reach this thread ahead of Completed as
        /// long as the publisher raises them first, because BeginInvoke messages run in the order
        /// posted.
        /// </summary>
        private void HandleCompleted(EventArgs e)
        {
            // The dialog calling BeginInvoke() and putting this into the dialog's thread message queue
            // is being a little aggressive. We need to worry less about getting every single message
            // to the dialog. If the dialog is disposed or shutting down, all of the messages will be ignored and
            // an exception will be thrown.
            if (Disposing || IsDisposed || !IsHandleCreated) return;

            if (InvokeRequired)
            {
                BeginInvoke(new Action<EventArgs>(HandleCompleted), e);
                return;
            }

            // With the per-file line hidden, the main label is docked to fill the panel so the
            // summary gets the full height.
            _itemTransferStatusLabel.Visible = false;
            _statusLabel.Dock = DockStyle.Fill;

            if (!_hasDeploymentErrors)
            {
                // The deployment passed
                _statusLabel.Text = _publisher.IsExporting ? ModeMessage(false, false, null, " was successful.") : "All deployments were successful.";
                _statusPanel.BackColor = UiUtil.OkColor;
            }
            else
            {
                // The deployment failed for at least one of the player machines
                _statusLabel.Text = "One or more deployments failed. Review each deployment's status below. ";
                _statusPanel.BackColor = UiUtil.CautionColor;
            }

            // No further step can run, so only the renamed Close button stays available.
            _okButton.Visible = false;
            _cancelButton.Text = "Close";
            _cancelButton.Focus();
        }

        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                this.Close();
            }
        }

        #endregion

        #region Grid row creation

        /// <summary>
        /// The row's Tag holds the error, or null on success. DeploymentGrid_CellClick relies on
        /// this and shows a tooltip only for rows whose Tag is a DeploymentError.
        /// </summary>
        private DataGridViewRow NewRowFromDeployment(string machineName, DeploymentError error, bool isWebSign)
        {
            var newRow = new DataGridViewRow { Tag = error };

            var nameCell = new DataGridViewTextBoxCell();
            if (isWebSign)
            {
                nameCell.Value = machineName + " (published signs)";
            }
            else
            {
                nameCell.Value = machineName;
            }
            newRow.Cells.Add(nameCell);

            var resultCell = new DataGridViewTextBoxCell();
            if (error == null)
            {
                resultCell.Style.ForeColor = Color.Green;
                if (isWebSign)
                {
                    resultCell.Value = "Publication succeeded";
                }
                else
                {
                    // With ment set and no "ing", deploy mode shows "Deployment succeeded". An
                    // export shows "Export succeeded".
                    resultCell.Value = ModeMessage(false, false, null, " succeeded", true);
                }
            }
            else 
            {
                resultCell.Style.ForeColor = Color.Red;
                if (isWebSign)
                {
                    resultCell.Value = "Publication failed";
                }
                else
                {
                    resultCell.Value = ModeMessage(false, false, null, " failed", true);
                }
            }
            newRow.Cells.Add(resultCell);

            return newRow;
        }

        private void ShowBehaviorCheckBox()
        {
            _behaviorCheckBox.Visible = true;
        }

        /// <summary>
        /// Builds one problem row: machine, source text, description and a resolution combo box.
        /// The row's Tag keeps the DeploymentProblemInfo so that later progress events and
        /// SaveProblemGrid can find it again.
        /// </summary>
        private DataGridViewRow NewRowFromProblem(DeploymentProblemInfo problem, bool isWebSign)
        {
            var newRow = new DataGridViewRow { Tag = problem };

            var nameCell = new DataGridViewTextBoxCell();
            if (isWebSign)
            {
                nameCell.Value = problem.Machine.Name + " (published signs)";
            }
            else
            {
                // Outside the sign case, a problem that has no machine gets an empty name instead
                // of throwing.
                nameCell.Value = (problem.Machine == null) ? string.Empty : problem.Machine.Name;
            }
            
            newRow.Cells.Add(nameCell);

            var sourceCell = new DataGridViewTextBoxCell { Value = problem.SourceText };
            newRow.Cells.Add(sourceCell);

            var descriptionCell = new DataGridViewTextBoxCell { Value = problem.Description };
            newRow.Cells.Add(descriptionCell);
            // Severity picks the description colour. At 3 or below it is black, up to 7 it is
            // blue, and above 7 it is red; for example, severity 5 shows blue.
            if (problem.Severity <= 3)
            {
                descriptionCell.Style.ForeColor = Color.Black;
            }
            else if (problem.Severity <= 7)
            {
                descriptionCell.Style.ForeColor = Color.Blue;
            }
            else
            {
                descriptionCell.Style.ForeColor = Color.Red;
            }

            // A drop-down button appears only when there is a real choice. A single resolution is
            // displayed without one.
            var resolutionCell = new DataGridViewComboBoxCell
            {
                DisplayStyle = (problem.PossibleResolutions.Count() > 1 ? DataGridViewComboBoxDisplayStyle.DropDownButton : DataGridViewComboBoxDisplayStyle.Nothing)
            };

            foreach (var res in problem.PossibleResolutions)
            {
                var str = GetProblemResolutionDisplayString(res);
                resolutionCell.Items.Add(str);
            }

            // Every possible resolution is listed by the same display string that SaveProblemGrid
            // later compares against, so the preselected value can be matched back to its index.
            var selectedString = ((problem.SelectedResolution == null) ? string.Empty : GetProblemResolutionDisplayString(problem.SelectedResolution));
            resolutionCell.Value = selectedString;

            newRow.Cells.Add(resolutionCell);

            return newRow;
        }

        /// <summary>
        /// On success the publisher's message is shown as is, in green except for ignore
        /// resolutions. On failure the message is prefixed with "Error: " and shown in red.
        /// </summary>
        private void SetResolutionResultMessage(DataGridViewComboBoxCell cell, DeploymentProblemProgressEventArgs problemProgress)
        {
            string message;
            var foreColor = Color.Black;
            if (problemProgress.Success)
            {
                // problemProgress.Message contains the result string
                message = problemProgress.Message;
                // for now, don't draw ignored problems in green
                foreColor = problemProgress.IsIgnoreResolution ? SystemColors.ControlText : Color.Green;
            }
            else
            {
                // problemProgress.Message contains an exception message indicating the resolution failed
                message = "Error: " + problemProgress.Message;
                foreColor = Color.Red;
            }

            SetCellMessage(cell, message, foreColor);
        }

        /// <summary>
        /// Attached by DisplayError when the run can go on after an error. It removes itself before
        /// resuming, so a later DisplayError can attach it again without a duplicate.
        /// </summary>
        private void OkButton_ClickAfterResolved(object sender, EventArgs e)
        {
            _okButton.Click -= OkButton_ClickAfterResolved;

            _publisher.ContinueDeploy();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Implements the behavior performed during an OnLoad event.
        /// </summary>
        /// <param name="e">One or more EventArgs.</param>
        protected override void OnLoad(EventArgs e)
        {
            // The base call comes first so the form's Load event still fires.
            base.OnLoad(e);

            // Deploy runs on a thread-pool thread so the UI stays responsive. All publisher events
            // are therefore raised off the UI thread, which is why every handler checks
            // InvokeRequired.
            Task.Run(() =>
            {
                try
                {
                    //check to see if custom deployment path is being used in Registry. 
                    //If there was a problem with reading registry item, customized path is ignored.
                    RegistryTweaks.CheckForCustomDeploymentPath();

                    _publisher.Deploy();
                }
                catch (Exception ex)
                {
                    // Any exception from the registry check or from Deploy ends up here. It is
                    // shown on the UI thread instead of escaping the task.
                    ShowErrorMessage(ex);
                }
            });
        }

        private void ShowErrorMessage(Exception ex)
        {
            // The dialog calling BeginInvoke() and putting this into the dialog's thread message queue
            // is being a little aggressive. We need to worry less about getting every single message
            // to the dialog. If the dialog is disposed or shutting down, all of the messages will be ignored and
            // an exception will be thrown.
            if (Disposing || IsDisposed || !IsHandleCreated) return;

            if (InvokeRequired)
            {
                BeginInvoke(new Action<Exception>(ShowErrorMessage), ex);
                return;
            }

            if(ex != null)
            {
                MessageBox.Show("An unexpected problem occurred:" + Environment.NewLine + ex.Message, "Unexpected Problem", MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Turns each row's selected display string back into its index within that problem's
        /// PossibleResolutions, in grid row order. For example, with resolutions A, B and C and B
        /// selected, the index is 1. If no entry matches, the index stays -1. If two resolutions
        /// share a display string, the first one is used.
        /// </summary>
        private void SaveProblemGrid()
        {
            var resolutionIndices = new List<int>(_problemGrid.Rows.Count);

            var rowIndex = 0;
            foreach (DataGridViewRow row in _problemGrid.Rows)
            {
                // The publisher needs to know which resolution the user selected in each combo box.
                // Every row starts with -1 (no matching resolution) and is filled in when a match is found.
                resolutionIndices.Add(-1);

                // Every row in this grid is created by NewRowFromProblem, so the Tag cast holds.
                var info = (DeploymentProblemInfo)row.Tag;

                var cell = (DataGridViewComboBoxCell)row.Cells[_resolutionColumn.Index];
                var selectedString = (string)cell.Value;

                var resolutionIndex = 0;
                foreach (var res in info.PossibleResolutions)
                {
                    var str = GetProblemResolutionDisplayString(res);
                    if (selectedString == str)
                    {
                        resolutionIndices[rowIndex] = resolutionIndex;
                        break;
                    }

                    resolutionIndex++;
                }

                rowIndex++;
            }

            _publisher.SetResolutions(resolutionIndices);
        }

        /// <summary>
        /// Looks up a resolution's display text in the UI resource file by its type name.
        /// ResourceManager.GetString returns null when no entry has that key.
        /// </summary>
        private static string GetProblemResolutionDisplayString(Type resolution)
        {
            var key = _deploymentResolutionKeyPrefix + resolution.Name;
            return Properties.Resources.ResourceManager.GetString(key);
        }

        /// <summary>
        /// Does a linear search comparing each row's Tag with the == operator, and returns the
        /// first match or null.
        /// </summary>
        private DataGridViewRow FindRowByProblem(DeploymentProblemInfo problem)
        {
            DataGridViewRow row = null;
            foreach (DataGridViewRow r in _problemGrid.Rows)
            {
                if ((DeploymentProblemInfo)r.Tag == problem)
                {
                    row = r;
                    break;
                }
            }

            return row;
        }

        /// <summary>
        /// Turns a resolution combo cell into a fixed read-only message. The list is replaced by
        /// the single message and the drop-down button is hidden, so the user can no longer change
        /// a choice once it is being processed.
        /// </summary>
        private void SetCellMessage(DataGridViewComboBoxCell cell, string message, Color foreColor)
        {
            cell.ReadOnly = true;

            cell.Items.Clear();
            cell.Items.Add(message);

            cell.Style.ForeColor = foreColor;
            cell.DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing;
            // Default the selected item so the drop-down isn't populated
            cell.Value = cell.Items[0];
        }

        /// <summary>
        /// Handles Resolve. The checkbox is locked first so its state cannot change between reading
        /// it and persisting it. The selections are then sent, the behaviour is persisted if
        /// requested, and the run is resumed.
        /// </summary>
        private void OkButton_ClickBeforeResolved(object sender, EventArgs e)
        {
            _okButton.Click -= OkButton_ClickBeforeResolved;

            _behaviorCheckBox.Enabled = false;

            SaveProblemGrid();

            if (_behaviorCheckBox.Checked)
            {
                _publisher.PersistBehavior();
            }

            _behaviorCheckBox.Visible = false;

            // In the hash phase the old problem rows are dropped before continuing. Later progress
            // events for them then find no row and are ignored.
            if (_publisher.CurrentState == DeploymentState.HashValueComputer)
            {
                _problemGrid.Rows.Clear();
            }

            _publisher.ContinueDeploy();
        }

        /// <summary>
        /// An empty Rectangle means no bounds have been stored, so the designer size and the
        /// centred start position are kept.
        /// </summary>
        private void LoadSettings()
        {
            var bounds = Properties.Settings.Default.DeploymentDialogBounds;
            if (!bounds.IsEmpty)
            {
                this.Bounds = bounds;
            }
        }

        /// <summary>
        /// Only updates the in-memory settings value. Nothing in this class calls Save on the
        /// settings.
        /// </summary>
        private void SaveSettings()
        {
            Properties.Settings.Default.DeploymentDialogBounds = this.Bounds;
        }

        /// <summary>
        /// Implements the behavior performed when the form is closed.
        /// </summary>
        /// <param name="e">A FormClosedEventArgs that contains event data.</param>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Bounds are read here, before the base close processing runs.
            SaveSettings();

            if (_publisher != null)
            {
                _publisher.Completed -= Publisher_Completed;
                _publisher.Error -= Publisher_Error;
                _publisher.FileTransferProgress -= Publisher_FileTransferProgress;
                _publisher.ProblemsFound -= Publisher_ProblemsFound;
                _publisher.Progress -= Publisher_Progress;

                // After disposal here, the IsDisposed check in Dispose stops a second Dispose
                // call.
                _publisher.Dispose();
            }

            base.OnFormClosed(e);
        }

        #endregion

        #region Grid cell UI handling

        /// <summary>
        /// Only the content and status columns show a tooltip, so long text can be read in full.
        /// RowIndex -1 is the header row and is skipped.
        /// </summary>
        private void ProblemGrid_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex == _sourceColumn.Index || e.ColumnIndex == _problemColumn.Index)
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
            if (row.Tag is DeploymentProblemInfo info)
            {
                // Chrome uses 18ms/character to determine the tool tip show delay, Windows server 2008 uses 5 seconds.
                // Use Chrome's value, but provide some sanity
                problemToolTip.AutoPopDelay = Math.Max(5000, info.Description.Length * 18);

                // The tooltip is placed at the cell's bottom-left corner, in grid coordinates.
                var cellRect = _problemGrid.GetCellDisplayRectangle(columnIndex, rowIndex, false);
                var p = new Point(cellRect.Left, cellRect.Bottom);
                var text = (string)row.Cells[columnIndex].Value;

                problemToolTip.Show(text, _problemGrid, p, problemToolTip.AutoPopDelay);
            }
        }

        private void ProblemGrid_CellLeave(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex == _problemColumn.Index)
            {
                problemToolTip.Hide(_problemGrid);
            }
        }

        /// <summary>
        /// Asks the publisher to stop before closing. The null-conditional call lets Close still
        /// run if no publisher exists.
        /// </summary>
        private void CancelButton_Click(object sender, EventArgs e)
        {
            _publisher?.Cancel();

            this.Close();
        }

        #endregion

        // The error message is created by the deployment publisher so that command line deploys can reuse the message.
        private void DisplayError(string errorMessage, bool canContinue)
        {
            _statusLabel.Text = errorMessage;
            _statusPanel.BackColor = ContentManager.UI.Utilities.UiUtil.ErrorColor;
            _itemTransferStatusLabel.Text = string.Empty;
            if(canContinue) {
                _okButton.Text = "Continue";
                _okButton.Click += OkButton_ClickAfterResolved;
                _okButton.Visible = true;
            } else {
                _okButton.Visible = false;
                _cancelButton.Text = "Close";
            }
            _cancelButton.Focus();
        }

        /// <summary>
        /// Shows the short error text for failed rows when their status cell is clicked. Success
        /// rows have a null Tag, so the type pattern does not match them.
        /// </summary>
        private void DeploymentGrid_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex == _deploymentStatusColumn.Index && e.RowIndex >= 0)
            {
                if (_deploymentGrid.Rows[e.RowIndex].Tag is DeploymentError error)
                {
                    // The title is set on the shared tooltip and is not cleared afterwards, so it
                    // also appears on later problem-grid tooltips.
                    problemToolTip.ToolTipTitle = ModeMessage(false, false, null, " failed", true);
                    var cellRect = _deploymentGrid.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false);
                    var p = new Point(cellRect.Left, cellRect.Bottom);
                    problemToolTip.Show(error.ShortMessage, _deploymentGrid, p, problemToolTip.AutoPopDelay);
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
        /// The app expander is left out for the player cache export, single app publish and both
        /// cloud modes. Every other mode expands apps through the download service.
        /// </summary>
        private static DeploymentPublisher CreateDeploymentPublisher(IDataProviderHelper dataHelper, string deploymentId, ILevel level, DeploymentOptions options, MachineDeploymentType[] originalDeploymentTypes, DeploymentMode mode)
        {
            var appExpander = mode == DeploymentMode.ExportPlayerCache || mode == DeploymentMode.PublishApp || mode == DeploymentMode.CloudApp || mode == DeploymentMode.CloudApps ? null : new DeploymentAppExpander(true, Signage.Settings.DownloadService);

            var publisher = new DeploymentPublisher(dataHelper, deploymentId, level, Signage.Settings.DownloadService, options, null, originalDeploymentTypes, mode)
            {
                Builder = new DeploymentDataBuilder(dataHelper)
                {
                    AppExpander = appExpander,
                },
                ContentChecker = new UnsupportedContentChecker()
            };

            return publisher;
        }

        /// <summary>
        /// Builds mode-specific text as prefix + verb + suffix, where a null prefix or suffix adds
        /// nothing. For example, deploy mode with ing gives "Deploying". With ment it gives
        /// "Deployment" and ignores ing. PublishApp with ing gives "Publishing App". With lower it
        /// gives text such as "There were errors deploying the metadata.".
        /// </summary>
        private string ModeMessage(bool ing, bool lower, string prefix, string suffix, bool ment = false)
        {
            var message = string.Empty;

            if (_publisher.Mode == DeploymentMode.WebSignsOnly)
            {
                message = "Publish";
            }
            else if (_publisher.Mode == DeploymentMode.ExportPlayerCache)
            {
                message = "Export";
            }
            else if (_publisher.Mode == DeploymentMode.PublishApp)
            {
                message = "Publish" + (ing ? "ing" : "") + " App";
                // In the app modes the "ing" goes inside the verb before " App", so it is cleared
                // to stop a second "ing" being added at the end.
                ing = false;
            }
            else if (_publisher.Mode == DeploymentMode.CloudApp)
            {
                message = "Publish" + (ing ? "ing" : "") + " Cloud App";
                ing = false;
            }
            else if (_publisher.Mode == DeploymentMode.CloudApps)
            {
                message = "Publish" + (ing ? "ing" : "") + " Cloud Appmaker";
                ing = false;
            }
            else
            {
                message = "Deploy" + (ment ? "ment" : "");
                if (ment)
                {
                    // Deployment already names the action, so "Deploymenting" is avoided.
                    ing = false;
                }
            }

            if (ing)
            {
                message += "ing";
            }
            if (lower)
            {
                message = message.ToLower();
            }

            return prefix + message + suffix;
        }

        /// <summary>
        /// Releases the resources used by the Control.
        /// </summary>
        /// <param name="disposing">If true, releases both managed and unmanaged resources; otherwise, it releases only
        ///     unmanaged resources when called from the runtime finalizer.</param>
        protected override void Dispose(bool disposing)
        {
            // Covers disposal without OnFormClosed having run. The IsDisposed check avoids
            // disposing the publisher twice.
            if (disposing && _publisher != null && !_publisher.IsDisposed)
            {
                _publisher.Dispose();
            }

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the controls and lays them out: a bordered status panel at the top with two
        /// stacked 28-pixel labels, a horizontal split with the problem grid above and the
        /// deployment grid below, and the behaviour checkbox and OK and Cancel buttons along the
        /// bottom. Cancel is the form's CancelButton and OK its AcceptButton.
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
            _machineColumn.HeaderText = "Player Machine";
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
            _deploymentItemColumn.HeaderText = "Player Machine";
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
            Icon = Resources.ContentManagerClient;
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
    }
}

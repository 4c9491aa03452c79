/*
 * Lets the user pick which logs of one player machine to view, converts them to CSV temp files and
 * opens them in Notepad or Excel. On load, a background worker finds the player, service and
 * monitor event logs and the dated play log files. Its completion handler enables a check box for
 * each file found and bounds the date pickers to the play logs' date span. The View button copies
 * the checked choices into the _selected fields on the UI thread. A second worker then reads only
 * those fields, converts event logs through Log4netParser and merges the XML play logs, reporting
 * progress. When it completes, each CSV path opens in the chosen viewer and the dialog closes with
 * OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using ContentManager.UI.Utilities;
using ContentManager.Util;
using static Logging;
using RuntimeError = ContentManager.UI.Utilities.RuntimeError;

namespace ContentManager.UI.PlayerStatus
{
  public class RetrieveLogsDialog : Form
  {
    /// <summary>
    /// Span of days covered by the play log files; it stays null when none were found, which
    /// disables the play log check box.
    /// </summary>
    private DateRange _playLogDateRange;
    /// <summary>
    /// Paths found by the retrieval worker; each is null when its file does not exist, and the
    /// matching check box then stays disabled.
    /// </summary>
    private string _playerEventsFile;
    private string _serviceEventsFile;
    private string _monitorEventsFile;
    private List<String> _playLogFiles;
    /// <summary>
    /// Copies of the paths taken when View is clicked, or null for an unchecked or disabled box;
    /// the write worker reads these instead of the controls, which belong to the UI thread.
    /// </summary>
    private string _selectedPlayerEventsFile;
    private string _selectedServiceEventsFile;
    private string _selectedMonitorEventsFile;
    /// <summary>
    /// Play log files whose dates fall inside the picked range; null when the play log box is off.
    /// </summary>
    private List<String> _selectedPlayLogFiles;
    public List<String> SelectedPlayLogFiles { get { return _selectedPlayLogFiles; } }
    /// <summary>
    /// Must be set before the form loads, because OnLoad derives the log folders from it.
    /// </summary>
    private DataModel.Machine _machine;
    public DataModel.Machine Machine
    {
      get { return _machine; }
      set { _machine = value; }
    }

    public RetrieveLogsDialog()
    {
      InitializeComponent();
      PopulateViewLogsComboBox();
    }

    private const string NotepadExe = "notepad.exe";
    private const string ExcelExe = "excel.exe";

    public enum ViewLogApplication
    {
      Notepad,
      Excel
    }

    /// <summary>
    /// Relies on the combo box items being added in enum order: index 0 is Notepad and index 1 is
    /// Excel, and the Excel item exists only when it was detected.
    /// </summary>
    public ViewLogApplication SelectedViewLogApplication
    {
      get
      {
        return (ViewLogApplication) viewLogsUsingComboBox.SelectedIndex;
      }
      set
      {
        viewLogsUsingComboBox.SelectedIndex = (int)value;
      }
    }

    private void PopulateViewLogsComboBox()
    {
      viewLogsUsingComboBox.BeginUpdate();
      viewLogsUsingComboBox.Items.Clear();
      viewLogsUsingComboBox.Items.Add("Notepad");
      // A failure while probing for Excel is only logged, leaving Notepad as the sole choice.
      try
      {
        if (RegistryTweaks.IsExcelInstalled())
        {
          viewLogsUsingComboBox.Items.Add("Microsoft Excel");
        }
      }
      catch (Exception e)
      {
        Logger.Debug("Exception detecting if Excel is installed.", e);
      }
      viewLogsUsingComboBox.EndUpdate();
      // Selecting index 0 after filling makes SelectedViewLogApplication start on Notepad.
      viewLogsUsingComboBox.SelectedIndex = 0;

    }

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);
      // Lookup runs here rather than in the constructor, so that Machine, assigned after
      // construction, is available.
      RetrieveLogPathsAsync();
    }

    /// <summary>
    /// Enables the date pickers and their label only while the check box is both enabled and
    /// checked; a disabled box counts as off even if Checked is still true.
    /// </summary>
    private static void CheckEventsCheckBox(CheckBox checkBox, DateTimePicker startPicker, Label toLabel, DateTimePicker endPicker)
    {
      if (checkBox.Enabled && checkBox.Checked)
      {
        startPicker.Enabled = true;
        toLabel.Enabled = true;
        endPicker.Enabled = true;
      }
      else
      {
        startPicker.Enabled = false;
        toLabel.Enabled = false;
        endPicker.Enabled = false;
      }
    }

    private class DateRange
    {
      public DateTime Start, End;

      public DateRange(DateTime start, DateTime end)
      {
        Start = start;
        End = end;
      }
    }

    /// <summary>
    /// Returns null for a null or empty list. The range is seeded inverted (MaxValue, MinValue) so
    /// the first file sets both ends; files dated the 3rd, 7th and 5th give Start the 3rd and End
    /// the 7th.
    /// </summary>
    private static DateRange DateRangeFromFileList(List<String> files, string prefix)
    {
      if (files == null || files.Count == 0) return null;
      DateRange range = new DateRange(DateTime.MaxValue, DateTime.MinValue);
      foreach (var f in files)
      {
        DateTime d = ZalvaTro.PlayerManagerLink.ErrorLog.LogFileDate(f, prefix);
        if (d < range.Start) range.Start = d;
        if (d > range.End) range.End = d;
      }
      return range;
    }

    /// <summary>
    /// Returns null when the box is off. Otherwise it keeps, in source order, each file whose date
    /// from LogFileDate lies within the two picker values, both ends inclusive.
    /// </summary>
    private static List<String> SelectedFiles(List<String> sourceFiles, CheckBox checkBox, DateTimePicker startPicker, DateTimePicker endPicker, string prefix)
    {
      if (!checkBox.Enabled || !checkBox.Checked) return null;
      List<String> selectedFiles = new List<string>();
      foreach (string c in sourceFiles)
      {
        DateTime d = ZalvaTro.PlayerManagerLink.ErrorLog.LogFileDate(c, prefix);
        if (startPicker.Value <= d && d <= endPicker.Value) selectedFiles.Add(c);
      }
      return selectedFiles;
    }

    /// <summary>
    /// Snapshots every choice on the UI thread before starting the write worker, which reads only
    /// the fields.
    /// </summary>
    private void OkButton_Click(object sender, EventArgs e)
    {
      _selectedPlayLogFiles = SelectedFiles(_playLogFiles, playLogCheckBox, playLogStartPicker, playLogEndPicker, "Plays");
      _selectedPlayerEventsFile = playerEventsCheckBox.Enabled && playerEventsCheckBox.Checked ? _playerEventsFile : null;
      _selectedServiceEventsFile = serviceEventsCheckBox.Enabled && serviceEventsCheckBox.Checked ? _serviceEventsFile : null;
      _selectedMonitorEventsFile = monitorEventsCheckBox.Enabled && monitorEventsCheckBox.Checked ? _monitorEventsFile : null;
      WriteLogsAsync();
    }

    private void PlayerEventsCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      CheckOkButton();
    }

    private void ServiceEventsCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      CheckOkButton();
    }

    private void MonitorEventsCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      CheckOkButton();
    }

    private void PlayLogCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      CheckEventsCheckBox(playLogCheckBox, playLogStartPicker, playLogToLabel, playLogEndPicker);
      CheckOkButton();
    }

    /// <summary>
    /// View is enabled when at least one enabled box is checked.
    /// </summary>
    private void CheckOkButton()
    {
      okButton.Enabled = (playerEventsCheckBox.Enabled && playerEventsCheckBox.Checked || 
                          serviceEventsCheckBox.Enabled && serviceEventsCheckBox.Checked || 
                          monitorEventsCheckBox.Enabled && monitorEventsCheckBox.Checked || 
                          playLogCheckBox.Enabled && playLogCheckBox.Checked);
    }

    /// <summary>
    /// Disables the controls until results arrive and resets the play log range. Both folder paths
    /// are computed here and packed into a Tuple because RunWorkerAsync takes a single argument.
    /// </summary>
    private void RetrieveLogPathsAsync()
    {
      okButton.Enabled = false;
      groupBox1.Enabled = false;
      _playLogDateRange = null;
      string serviceLogPath = DataModel.Deployment.ContentPlayerServiceLogPath(_machine);
      string profileLogPath = DataModel.Deployment.ContentPlayerProfileLogPath(_machine);
      Tuple<string, string> paths = new Tuple<string, string>(serviceLogPath, profileLogPath);
      retrieveLogPathsWorker.RunWorkerAsync(paths);
    }

    class RetrieveLogFileResult
    {
      public String PlayerLogPath;
      public String MonitorLogPath;
      public String ServiceLogPath;
      public readonly List<String> PlayLogPaths = new List<string>();
    }

    /// <summary>
    /// Runs off the UI thread and checks for cancellation between steps. If the service log folder
    /// is missing, the empty result (no play logs, all paths null) is returned, which later
    /// disables every check box. Play logs are searched in the profile folder; the service and
    /// monitor logs come from the service folder.
    /// </summary>
    private void RetrieveLogPathsWorker_DoWork(object sender, DoWorkEventArgs e)
    {
      BackgroundWorker worker = (BackgroundWorker) sender;
      Tuple<string, string> paths = (Tuple<string, string>) e.Argument;
      string serviceLogPath = paths.Item1;
      string profileLogPath = paths.Item2;
      RetrieveLogFileResult result = new RetrieveLogFileResult();
      if (Directory.Exists(serviceLogPath))
      {
        result.PlayLogPaths.AddRange(ZalvaTro.PlayerManagerLink.ErrorLog.AllFiles("Plays", ZalvaTro.PlayerManagerLink.ErrorLog.DefaultExtension, profileLogPath));
        if (worker.CancellationPending) return;

        string playerLog = Path.Combine(profileLogPath, "PlayerLog.txt");
        result.PlayerLogPath = File.Exists(playerLog) ? playerLog : null;
        if (worker.CancellationPending) return;

        string serviceLog = Path.Combine(serviceLogPath, "ServiceLog.txt");
        result.ServiceLogPath = File.Exists(serviceLog) ? serviceLog : null;
        if (worker.CancellationPending) return;

        string monitorLog = Path.Combine(serviceLogPath, "MonitorLog.txt");
        result.MonitorLogPath = File.Exists(monitorLog) ? monitorLog : null;
        if (worker.CancellationPending) return;
      }
      e.Result = result;
    }

    private void RetrieveLogPathsWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      // A closed or disposed form has no controls left to update, so the results are dropped.
      if (e.Cancelled || !IsHandleCreated || Disposing || IsDisposed) return;

      // On error the options and View stay disabled.
      if (e.Error != null)
      {
        Logger.Debug("An error occurred retrieving log files for player " + _machine.Name, e.Error);
        MessageBox.Show("An error occurred retrieving log files: " + e.Error.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }

      RetrieveLogFileResult result = (RetrieveLogFileResult) e.Result;
      _playLogFiles = result.PlayLogPaths;
      if (_playLogFiles.Count > 0)
      {
        // Sorting orders the files by path before the date range is taken.
        _playLogFiles.Sort();
        _playLogDateRange = DateRangeFromFileList(_playLogFiles, "Plays");
      }
      _playerEventsFile = result.PlayerLogPath;
      _serviceEventsFile = result.ServiceLogPath;
      _monitorEventsFile = result.MonitorLogPath;

      groupBox1.Enabled = true;
      playerEventsCheckBox.Enabled = !string.IsNullOrEmpty(_playerEventsFile);
      serviceEventsCheckBox.Enabled = !string.IsNullOrEmpty(_serviceEventsFile);
      monitorEventsCheckBox.Enabled = !string.IsNullOrEmpty(_monitorEventsFile);
      // Disables and hides the play log controls when the range is null, otherwise bounds both
      // pickers to it.
      CheckDateRange(_playLogDateRange, playLogCheckBox, playLogStartPicker, playLogToLabel, playLogEndPicker);
      playLogCheckBox.Text = _playLogDateRange == null ? "No content play logs were found." : "&Content play log from";
      // Checking a box raises CheckedChanged, which runs CheckOkButton; each event box starts
      // checked when its file exists, while the play log box is left as it was.
      if (playerEventsCheckBox.Enabled)
        playerEventsCheckBox.Checked = true;
      if (serviceEventsCheckBox.Enabled)
        serviceEventsCheckBox.Checked = true;
      if (monitorEventsCheckBox.Enabled)
        monitorEventsCheckBox.Checked = true;

      // View is then enabled whatever was checked.
      okButton.Enabled = true;
      okButton.Focus();
    }

    /// <summary>
    /// MinDate and MaxDate are set before Value because DateTimePicker rejects a Value outside its
    /// bounds. Dates are truncated to midnight, so files from the 3rd and 7th limit both pickers to
    /// those days, with start on the 3rd and end on the 7th.
    /// </summary>
    private static void CheckDateRange(DateRange dateRange, CheckBox checkBox, DateTimePicker startPicker, Label toLabel, DateTimePicker endPicker)
    {
      if (dateRange == null)
      {
        checkBox.Enabled = false;
        checkBox.Checked = false;
        startPicker.Visible = false;
        toLabel.Visible = false;
        endPicker.Visible = false;
      }
      else
      {
        checkBox.Enabled = true;
        startPicker.Visible = true;
        toLabel.Visible = true;
        endPicker.Visible = true;
        startPicker.MinDate = dateRange.Start.Date;
        startPicker.MaxDate = dateRange.End.Date;
        startPicker.Value = dateRange.Start.Date;
        endPicker.MinDate = dateRange.Start.Date;
        endPicker.MaxDate = dateRange.End.Date;
        endPicker.Value = dateRange.End.Date;
      }
      CheckEventsCheckBox(checkBox, startPicker, toLabel, endPicker);
    }


    protected override void OnFormClosed(FormClosedEventArgs e)
    {
      CancelWorkers();
      base.OnFormClosed(e);
    }

    /// <summary>
    /// Cancels the retrieval worker if it is busy, and otherwise the write worker.
    /// </summary>
    private void CancelWorkers()
    {
      if (retrieveLogPathsWorker.IsBusy) retrieveLogPathsWorker.CancelAsync();
      else if (writeLogWorker.IsBusy) writeLogWorker.CancelAsync();
    }

    /// <summary>
    /// Swaps the options for the progress box, placed at the options' bounds, and disables View so
    /// a second run cannot start while the worker is busy.
    /// </summary>
    public void WriteLogsAsync()
    {
      groupBox1.Visible = false;
      viewLogsUsingLabel.Visible = false;
      viewLogsUsingComboBox.Visible = false;
      okButton.Enabled = false;

      progressGroupBox.Bounds = groupBox1.Bounds;
      progressGroupBox.Visible = true;

      writeLogWorker.RunWorkerAsync();
    }

    /// <summary>
    /// Converts each selected source into its own temp CSV in a fixed order (player, service,
    /// monitor, then play logs), so the viewers open in that order. Parse problems collect in
    /// errors instead of failing the run; exceptions thrown here surface as e.Error in the
    /// completion handler.
    /// </summary>
    private void WriteLogWorker_DoWork(object sender, DoWorkEventArgs e)
    {
      BackgroundWorker worker = (BackgroundWorker) sender;
      List<string> allPaths = new List<string>();
      List<string> errors = new List<string>();
      if (!string.IsNullOrEmpty(_selectedPlayerEventsFile))
      {
        string path;
        WriteLog4netFile(_selectedPlayerEventsFile, worker, errors, out path);
        allPaths.Add(path);
      }
      if (worker.CancellationPending) return;
      if (!string.IsNullOrEmpty(_selectedServiceEventsFile))
      {
        string path;
        WriteLog4netFile(_selectedServiceEventsFile, worker, errors, out path);
        allPaths.Add(path);
      }
      if (worker.CancellationPending) return;
      if (!string.IsNullOrEmpty(_selectedMonitorEventsFile))
      {
        string path;
        WriteLog4netFile(_selectedMonitorEventsFile, worker, errors, out path);
        allPaths.Add(path);
      }
      if (worker.CancellationPending) return;
      if (SelectedPlayLogFiles!= null && SelectedPlayLogFiles.Count > 0)
      {
        string path;
        ConcatenateFiles(SelectedPlayLogFiles, true, worker, out path);
        allPaths.Add(path);
      }
      if (worker.CancellationPending) return;
      e.Result = new WriteLogResult(allPaths, errors);
    }

    private class WriteLogResult
    {
      public readonly List<String> Paths;
      public readonly List<String> Errors;
      public WriteLogResult(List<string> paths, List<string> errors)
      {
        Paths = paths;
        Errors = errors;
      }
    }

    /// <summary>
    /// Column names match the six fields Parser_EntryParsed writes per row.
    /// </summary>
    private static void WriteLog4netHeader(StreamWriter writer)
    {
      writer.WriteLine(@"""DateTime"",""Thread"",""Level"",""Logger"",""Nested Diagnostic Context"",""Message""");
    }

    /// <summary>
    /// FileShare.ReadWrite lets the file be opened while another process still has it open for
    /// writing. The per-file context reaches the event handlers through the parser's user state.
    /// </summary>
    private void WriteLog4netFile(string sourcePath, BackgroundWorker worker, List<string> errors, out string path)
    {
      path = IO.RandomTempPath(".csv");
      using (StreamWriter writer = new StreamWriter(path))
      {
        WriteLog4netHeader(writer);
        using (FileStream sourceStream = new FileStream(sourcePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
          Log4netParser parser = new Log4netParser();
          parser.EntryParsed += Parser_EntryParsed;
          parser.EntryError += Parser_EntryError;
          ParserUserState state = new ParserUserState { SourcePath = sourcePath, Worker = worker, Writer = writer, Errors = errors };
          parser.Parse(sourceStream, state);
        }
      }
    }


    /// <summary>
    /// A struct, so each handler gets a copy, but its members are references, so writes through
    /// Writer and Errors reach the shared objects.
    /// </summary>
    private struct ParserUserState
    {
      public string SourcePath;
      public BackgroundWorker Worker;
      public StreamWriter Writer;
      public List<String> Errors;
    }

    private void Parser_EntryParsed(object sender, Log4netParser.EntryEventArgs e)
    {
      ParserUserState state = (ParserUserState) e.UserState;
      // Quotes inside the message are doubled for CSV, so say "hi" becomes say ""hi""; the other
      // fields are written as they are.
      string message = e.Entry["Message"].Replace("\"", "\"\"");
      state.Writer.WriteLine(string.Format(@"""{0}"",""{1}"",""{2}"",""{3}"",""{4}"",""{5}""", e.Entry["DateTime"], e.Entry["Thread"], e.Entry["Level"], e.Entry["Logger"], e.Entry["Nested Diagnostic Context"], message));
      // Progress is the read position as a share of the stream length, capped at 100; 512 of 2048
      // bytes gives 25. An empty stream reports 100 rather than dividing by zero.
      int progress = 100;
      if (0 < e.SourceReader.BaseStream.Length) progress = (int) Math.Min(100, Math.Round((100.0f * e.SourceReader.BaseStream.Position) / (e.SourceReader.BaseStream.Length)));
      state.Worker.ReportProgress(progress);
      // Setting Cancel on the event args passes a pending cancellation back to the parser.
      if (state.Worker.CancellationPending) e.Cancel = true;
    }

    /// <summary>
    /// Records the unparsable line with its source file, and the run continues.
    /// </summary>
    private void Parser_EntryError(object sender, Log4netParser.ErrorEventArgs e)
    {
      ParserUserState state = (ParserUserState) e.UserState;
      state.Errors.Add(state.SourcePath + ": Unable to parse line \"" + e.SourceText + "\": " + e.Exception.Message);
    }

    /// <summary>
    /// Merges XML log files into one temp CSV. isPlaylog selects the play log header; otherwise the
    /// Type, DateTime, Details header matches WriteEntry's error and message rows. Fragment
    /// conformance lets each file hold several top-level elements without a single root.
    /// </summary>
    private static void ConcatenateFiles(List<String> sourceFiles, bool isPlaylog, BackgroundWorker worker, out string path)
    {
      path = Util.IO.RandomTempPath(".csv");
      using (StreamWriter writer = new StreamWriter(path))
      {
        if (isPlaylog)
          writer.WriteLine(@"""Transaction ID"",""Advertiser ID"",""Content ID"",""Content Name"",""Begin"",""Template ID"",""Region ID"",""Action"",""Sign Status""");
        else
          writer.WriteLine(@"""Type"",""DateTime"",""Details""");

        XmlReaderSettings settings = new XmlReaderSettings {ConformanceLevel = ConformanceLevel.Fragment};

        foreach (string file in sourceFiles)
        {
          // Progress 0 with the file path as state resets the bar and shows the file name.
          worker.ReportProgress(0, file);
          using (var fileStream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
          using (StreamReader sourceStream = new StreamReader(fileStream))
          {
            XmlReader reader = XmlReader.Create(sourceStream, settings);
            while (reader.Read())
            {
              int progress = 100;
              if (0 < sourceStream.BaseStream.Length) progress = (int) Math.Min(100, Math.Round((100.0f * sourceStream.BaseStream.Position) / (sourceStream.BaseStream.Length)));
              worker.ReportProgress(progress);
              // This break ends reading of the current file only.
              if (worker.CancellationPending) break;

              // Only start elements are handed to EntryFromLogFile; end tags, text and whitespace
              // are skipped.
              if (!reader.IsStartElement()) continue;
              object entry = EntryFromLogFile(reader);
              if (entry != null)
                WriteEntry(writer, entry);
            }
            reader.Close();
          }
        }
      }
    }

    /// <summary>
    /// Picks the row layout by runtime type; an object of any other type writes nothing. Play log
    /// rows leave the second column, Advertiser ID in the header, empty so the columns line up.
    /// </summary>
    private static void WriteEntry(TextWriter writer, object obj)
    {
      RuntimeError error = obj as RuntimeError;
      if (error != null)
      {
        writer.WriteLine(@"""Error"",""{0}"",""{1}""", error.When, error.Message);
        return;
      }
      RuntimeMessage message = obj as RuntimeMessage;
      if (message != null)
      {
        writer.WriteLine(@"""Message"",""{0}"",""{1}""", message.When, message.Message);
        return;
      }
      DataModel.PlayLogItem playlog = obj as DataModel.PlayLogItem;
      if (playlog != null)
      {
        writer.WriteLine(@"""{0}"","""",""{1}"",""{2}"",""{3}"",""{4}"",""{5}"",""{6}"",""{7}""", playlog.TransactionId, playlog.ContentId, playlog.ContentName, playlog.When, playlog.TemplateId, playlog.RegionId, playlog.Action, playlog.SignStatus);
      }
    }

    /// <summary>
    /// Reads one entry starting at its start element and returns a RuntimeMessage, RuntimeError or
    /// PlayLogItem, or null for any other element name. The Parse calls throw on malformed text,
    /// which ends the write worker with an error.
    /// </summary>
    public static object EntryFromLogFile(XmlReader reader)
    {
      if (reader.Name == "RuntimeMessage")
      {
        RuntimeMessage message = new RuntimeMessage { When = DateTime.Parse(reader.GetAttribute("When")) };
        if (reader.ReadToDescendant("Message")) message.Message = reader.ReadString();
        return message;
      }
      if (reader.Name == "RuntimeError")
      {
        RuntimeError error = new RuntimeError { When = DateTime.Parse(reader.GetAttribute("When")) };
        if (reader.ReadToDescendant("Message")) error.Message = reader.ReadString();
        return error;
      }
      if (reader.Name == "PlayLogItem")
      {
        DataModel.PlayLogItem playLog = new DataModel.PlayLogItem();
        // Fields are read in this fixed order with ReadToNextSibling, which only moves forward. If
        // one is missing or out of order, the reader ends at the parent's end tag and every later
        // field is left unset.
        if (reader.ReadToDescendant("TransactionId")) playLog.TransactionId = long.Parse(reader.ReadString());
        if (reader.ReadToNextSibling("ContentId")) playLog.ContentId = reader.ReadString();
        if (reader.ReadToNextSibling("ContentName")) playLog.ContentName = reader.ReadString();
        if (reader.ReadToNextSibling("When")) playLog.When = DateTime.Parse(reader.ReadString());
        if (reader.ReadToNextSibling("TemplateId")) playLog.TemplateId = reader.ReadString();
        if (reader.ReadToNextSibling("RegionId")) playLog.RegionId = reader.ReadString();
        if (reader.ReadToNextSibling("Action")) playLog.Action = reader.ReadString();
        if (reader.ReadToNextSibling("SignStatus")) playLog.SignStatus = reader.ReadString();
        return playLog;
      }
      return null;
    }

    /// <summary>
    /// Both success and failure set DialogResult to OK, which closes the modal dialog after the
    /// viewers start or the error is shown. Each CSV path opens in its own viewer process.
    /// </summary>
    private void WriteLogWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      if (e.Cancelled || !IsHandleCreated || Disposing || IsDisposed) return;
      if (e.Error == null)
      {
        progressFileLabel.Text = "Done";
        progressFileLabel.Update();
        WriteLogResult result = (WriteLogResult) e.Result;
        CheckForLogErrors(result);
        foreach (string path in result.Paths)
          ViewLogsInSelectedApplication(path, SelectedViewLogApplication);
      }
      else
      {
        progressFileLabel.Text = "Error";
        progressFileLabel.Update();
        Logger.Error("Error reading log files", e.Error);
        MessageBox.Show("An error occurred retrieving log files: " + e.Error.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
      DialogResult = DialogResult.OK;
    }

    /// <summary>
    /// Offers a text report only when errors exist; the count picks singular or plural, as in 1
    /// error or 3 errors.
    /// </summary>
    private void CheckForLogErrors(WriteLogResult result)
    {
      if (result.Errors != null && result.Errors.Count > 0)
      {
        string errors = result.Errors.Count == 1 ? "error" : "errors";
        string msg = "There were " + result.Errors.Count + " " + errors + " processing the logs."
          + Environment.NewLine + Environment.NewLine + "Would you like to see a report?";
        if (DialogResult.Yes == MessageBox.Show(msg, "Log File Errors", MessageBoxButtons.YesNo, MessageBoxIcon.Question))
        {
          try
          {
            string path = Util.IO.RandomTempPath(".txt");

            // CreateNew throws if the file already exists; that and any other failure is caught
            // and shown in a message box.
            using (
              FileStream outStream = new FileStream(path, FileMode.CreateNew,
                                                    FileAccess.Write,
                                                    FileShare.Read))
            using (StreamWriter writer = new StreamWriter(outStream))
            {
              foreach (string line in result.Errors)
                writer.WriteLine(line);
            }
            StartViewer(NotepadExe, path);
          }
          catch (Exception ex)
          {
            MessageBox.Show("Couldn't show error log: " + ex.Message, "Oh The Horrors",
              MessageBoxButtons.OK, MessageBoxIcon.Error);
          }
        }
      }
    }

    /// <summary>
    /// A value other than the two enum members starts nothing.
    /// </summary>
    private static void ViewLogsInSelectedApplication(string path, ViewLogApplication selectedApp)
    {
      if (ViewLogApplication.Notepad == selectedApp)
      {
        StartViewer(NotepadExe, path);
      }
      else if (ViewLogApplication.Excel == selectedApp)
      {
        StartViewer(ExcelExe, path);
      }
    }

    /// <summary>
    /// The path is quoted so spaces in it do not split the argument.
    /// </summary>
    private static void StartViewer(string viewerExe, string path)
    {
      string argument = "\"" + path + "\"";
      Process.Start(viewerExe, argument);
    }

    /// <summary>
    /// Only reports that carry a string update the label; percentage-only reports just move the
    /// bar.
    /// </summary>
    private void WriteLogWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
    {
      string path = e.UserState as string;
      if (path != null) progressFileLabel.Text = "Processing " + Path.GetFileName(path);
      progressBar.Value = e.ProgressPercentage;
    }

    /// <summary>
    /// Keeps start no later than end by pushing the end forward: with end on the 5th, picking the
    /// 8th as start moves end to the 8th.
    /// </summary>
    private static void StartPickerValueChanged(DateTimePicker startPicker, DateTimePicker endPicker)
    {
      if (endPicker.Value < startPicker.Value)
        endPicker.Value = startPicker.Value;
    }

    /// <summary>
    /// Mirror of StartPickerValueChanged. Pulling start back raises the start picker's handler,
    /// which finds the order already correct.
    /// </summary>
    private static void EndPickerValueChanged(DateTimePicker startPicker, DateTimePicker endPicker)
    {
      if (startPicker.Value > endPicker.Value)
        startPicker.Value = endPicker.Value;
    }

    private void PlayLogStartPicker_ValueChanged(object sender, EventArgs e)
    {
      StartPickerValueChanged(playLogStartPicker, playLogEndPicker);
    }

    private void PlayLogEndPicker_ValueChanged(object sender, EventArgs e)
    {
      EndPickerValueChanged(playLogStartPicker, playLogEndPicker);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;
    /// <summary>
    /// Holds the log choices; it is hidden while writing, and its bounds position progressGroupBox.
    /// </summary>
    private GroupBox groupBox1;
    private Button okButton;
    private Button cancelButton;
    private CheckBox playerEventsCheckBox;
    private CheckBox serviceEventsCheckBox;
    private DateTimePicker playLogEndPicker;
    private Label playLogToLabel;
    private DateTimePicker playLogStartPicker;
    private CheckBox playLogCheckBox;
    private Label viewLogsUsingLabel;
    private ComboBox viewLogsUsingComboBox;
    /// <summary>
    /// Retrieval supports cancellation only; writeLogWorker also reports progress, which its
    /// ProgressChanged handler turns into bar and label updates.
    /// </summary>
    private BackgroundWorker retrieveLogPathsWorker;
    private BackgroundWorker writeLogWorker;
    private GroupBox progressGroupBox;
    private ProgressBar progressBar;
    private Label progressFileLabel;
    private CheckBox monitorEventsCheckBox;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      new System.ComponentModel.ComponentResourceManager(typeof(RetrieveLogsDialog));
      this.groupBox1 = new System.Windows.Forms.GroupBox();
      this.monitorEventsCheckBox = new System.Windows.Forms.CheckBox();
      this.serviceEventsCheckBox = new System.Windows.Forms.CheckBox();
      this.playLogEndPicker = new System.Windows.Forms.DateTimePicker();
      this.playLogToLabel = new System.Windows.Forms.Label();
      this.playLogStartPicker = new System.Windows.Forms.DateTimePicker();
      this.playLogCheckBox = new System.Windows.Forms.CheckBox();
      this.playerEventsCheckBox = new System.Windows.Forms.CheckBox();
      this.okButton = new System.Windows.Forms.Button();
      this.cancelButton = new System.Windows.Forms.Button();
      this.viewLogsUsingLabel = new System.Windows.Forms.Label();
      this.viewLogsUsingComboBox = new System.Windows.Forms.ComboBox();
      this.retrieveLogPathsWorker = new System.ComponentModel.BackgroundWorker();
      this.writeLogWorker = new System.ComponentModel.BackgroundWorker();
      this.progressGroupBox = new System.Windows.Forms.GroupBox();
      this.progressFileLabel = new System.Windows.Forms.Label();
      this.progressBar = new System.Windows.Forms.ProgressBar();
      this.groupBox1.SuspendLayout();
      this.progressGroupBox.SuspendLayout();
      this.SuspendLayout();
      // 
      // groupBox1
      // 
      this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right);
      this.groupBox1.Controls.Add(this.monitorEventsCheckBox);
      this.groupBox1.Controls.Add(this.serviceEventsCheckBox);
      this.groupBox1.Controls.Add(this.playLogEndPicker);
      this.groupBox1.Controls.Add(this.playLogToLabel);
      this.groupBox1.Controls.Add(this.playLogStartPicker);
      this.groupBox1.Controls.Add(this.playLogCheckBox);
      this.groupBox1.Controls.Add(this.playerEventsCheckBox);
      this.groupBox1.Location = new System.Drawing.Point(12, 13);
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.Size = new System.Drawing.Size(450, 117);
      this.groupBox1.TabIndex = 0;
      this.groupBox1.TabStop = false;
      // 
      // monitorEventsCheckBox
      // 
      this.monitorEventsCheckBox.AutoSize = true;
      this.monitorEventsCheckBox.Location = new System.Drawing.Point(6, 65);
      this.monitorEventsCheckBox.Name = "monitorEventsCheckBox";
      this.monitorEventsCheckBox.Size = new System.Drawing.Size(96, 17);
      this.monitorEventsCheckBox.TabIndex = 9;
      this.monitorEventsCheckBox.Text = "&Monitor events";
      this.monitorEventsCheckBox.UseVisualStyleBackColor = true;
      this.monitorEventsCheckBox.CheckedChanged += new System.EventHandler(this.MonitorEventsCheckBox_CheckedChanged);
      // 
      // serviceEventsCheckBox
      // 
      this.serviceEventsCheckBox.AutoSize = true;
      this.serviceEventsCheckBox.Location = new System.Drawing.Point(6, 42);
      this.serviceEventsCheckBox.Name = "serviceEventsCheckBox";
      this.serviceEventsCheckBox.Size = new System.Drawing.Size(97, 17);
      this.serviceEventsCheckBox.TabIndex = 8;
      this.serviceEventsCheckBox.Text = "&Service events";
      this.serviceEventsCheckBox.UseVisualStyleBackColor = true;
      this.serviceEventsCheckBox.CheckedChanged += new System.EventHandler(this.ServiceEventsCheckBox_CheckedChanged);
      // 
      // playLogEndPicker
      // 
      this.playLogEndPicker.Format = System.Windows.Forms.DateTimePickerFormat.Short;
      this.playLogEndPicker.Location = new System.Drawing.Point(260, 85);
      this.playLogEndPicker.Name = "playLogEndPicker";
      this.playLogEndPicker.Size = new System.Drawing.Size(95, 20);
      this.playLogEndPicker.TabIndex = 7;
      this.playLogEndPicker.ValueChanged += new System.EventHandler(this.PlayLogEndPicker_ValueChanged);
      // 
      // playLogToLabel
      // 
      this.playLogToLabel.AutoSize = true;
      this.playLogToLabel.Location = new System.Drawing.Point(238, 89);
      this.playLogToLabel.Name = "playLogToLabel";
      this.playLogToLabel.Size = new System.Drawing.Size(16, 13);
      this.playLogToLabel.TabIndex = 6;
      this.playLogToLabel.Text = "to";
      // 
      // playLogStartPicker
      // 
      this.playLogStartPicker.Format = System.Windows.Forms.DateTimePickerFormat.Short;
      this.playLogStartPicker.Location = new System.Drawing.Point(137, 85);
      this.playLogStartPicker.Name = "playLogStartPicker";
      this.playLogStartPicker.Size = new System.Drawing.Size(95, 20);
      this.playLogStartPicker.TabIndex = 5;
      this.playLogStartPicker.ValueChanged += new System.EventHandler(this.PlayLogStartPicker_ValueChanged);
      // 
      // playLogCheckBox
      // 
      this.playLogCheckBox.AutoSize = true;
      this.playLogCheckBox.Location = new System.Drawing.Point(6, 88);
      this.playLogCheckBox.Name = "playLogCheckBox";
      this.playLogCheckBox.Size = new System.Drawing.Size(125, 17);
      this.playLogCheckBox.TabIndex = 4;
      this.playLogCheckBox.Text = "&Content play log from";
      this.playLogCheckBox.UseVisualStyleBackColor = true;
      this.playLogCheckBox.CheckedChanged += new System.EventHandler(this.PlayLogCheckBox_CheckedChanged);
      // 
      // playerEventsCheckBox
      // 
      this.playerEventsCheckBox.AutoSize = true;
      this.playerEventsCheckBox.Location = new System.Drawing.Point(6, 19);
      this.playerEventsCheckBox.Name = "playerEventsCheckBox";
      this.playerEventsCheckBox.Size = new System.Drawing.Size(90, 17);
      this.playerEventsCheckBox.TabIndex = 0;
      this.playerEventsCheckBox.Text = "&Player events";
      this.playerEventsCheckBox.UseVisualStyleBackColor = true;
      this.playerEventsCheckBox.CheckedChanged += new System.EventHandler(this.PlayerEventsCheckBox_CheckedChanged);
      // 
      // okButton
      // 
      this.okButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
      this.okButton.Location = new System.Drawing.Point(306, 174);
      this.okButton.Name = "okButton";
      this.okButton.Size = new System.Drawing.Size(75, 23);
      this.okButton.TabIndex = 10;
      this.okButton.Text = "View";
      this.okButton.UseVisualStyleBackColor = true;
      this.okButton.Click += new System.EventHandler(this.OkButton_Click);
      // 
      // cancelButton
      // 
      this.cancelButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
      this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.cancelButton.Location = new System.Drawing.Point(387, 174);
      this.cancelButton.Name = "cancelButton";
      this.cancelButton.Size = new System.Drawing.Size(75, 23);
      this.cancelButton.TabIndex = 11;
      this.cancelButton.Text = "Cancel";
      this.cancelButton.UseVisualStyleBackColor = true;
      // 
      // viewLogsUsingLabel
      // 
      this.viewLogsUsingLabel.AutoSize = true;
      this.viewLogsUsingLabel.Location = new System.Drawing.Point(15, 144);
      this.viewLogsUsingLabel.Name = "viewLogsUsingLabel";
      this.viewLogsUsingLabel.Size = new System.Drawing.Size(80, 13);
      this.viewLogsUsingLabel.TabIndex = 1;
      this.viewLogsUsingLabel.Text = "&View logs using";
      // 
      // viewLogsUsingComboBox
      // 
      this.viewLogsUsingComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.viewLogsUsingComboBox.FormattingEnabled = true;
      this.viewLogsUsingComboBox.Location = new System.Drawing.Point(101, 141);
      this.viewLogsUsingComboBox.Name = "viewLogsUsingComboBox";
      this.viewLogsUsingComboBox.Size = new System.Drawing.Size(266, 21);
      this.viewLogsUsingComboBox.TabIndex = 12;
      // 
      // retrieveLogPathsWorker
      // 
      this.retrieveLogPathsWorker.WorkerSupportsCancellation = true;
      this.retrieveLogPathsWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.RetrieveLogPathsWorker_DoWork);
      this.retrieveLogPathsWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.RetrieveLogPathsWorker_RunWorkerCompleted);
      // 
      // writeLogWorker
      // 
      this.writeLogWorker.WorkerReportsProgress = true;
      this.writeLogWorker.WorkerSupportsCancellation = true;
      this.writeLogWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.WriteLogWorker_DoWork);
      this.writeLogWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.WriteLogWorker_ProgressChanged);
      this.writeLogWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.WriteLogWorker_RunWorkerCompleted);
      // 
      // progressGroupBox
      // 
      this.progressGroupBox.Controls.Add(this.progressFileLabel);
      this.progressGroupBox.Controls.Add(this.progressBar);
      this.progressGroupBox.Location = new System.Drawing.Point(12, 168);
      this.progressGroupBox.Name = "progressGroupBox";
      this.progressGroupBox.Size = new System.Drawing.Size(254, 103);
      this.progressGroupBox.TabIndex = 12;
      this.progressGroupBox.TabStop = false;
      this.progressGroupBox.Visible = false;
      // 
      // progressFileLabel
      // 
      this.progressFileLabel.AutoSize = true;
      this.progressFileLabel.Location = new System.Drawing.Point(6, 32);
      this.progressFileLabel.Name = "progressFileLabel";
      this.progressFileLabel.Size = new System.Drawing.Size(59, 13);
      this.progressFileLabel.TabIndex = 13;
      this.progressFileLabel.Text = "Processing";
      // 
      // progressBar
      // 
      this.progressBar.Anchor = (System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
      this.progressBar.Location = new System.Drawing.Point(6, 48);
      this.progressBar.Name = "progressBar";
      this.progressBar.Size = new System.Drawing.Size(242, 23);
      this.progressBar.TabIndex = 0;
      // 
      // RetrieveLogsDialog
      // 
      this.AcceptButton = this.okButton;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.cancelButton;
      this.ClientSize = new System.Drawing.Size(474, 209);
      this.Controls.Add(this.progressGroupBox);
      this.Controls.Add(this.viewLogsUsingComboBox);
      this.Controls.Add(this.viewLogsUsingLabel);
      this.Controls.Add(this.cancelButton);
      this.Controls.Add(this.okButton);
      this.Controls.Add(this.groupBox1);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.Icon = global::ContentManager.UI.Properties.Resources.ContentManagerClient;
      this.Name = "RetrieveLogsDialog";
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Retrieve Logs";
      this.groupBox1.ResumeLayout(false);
      this.groupBox1.PerformLayout();
      this.progressGroupBox.ResumeLayout(false);
      this.progressGroupBox.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion
    #endregion
  }
}

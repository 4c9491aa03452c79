/*
 * Modal progress dialog that starts a ContentFeedExporter for the given pages and file path as
 * soon as it is constructed. The exporter's events may arrive on other threads. Handlers that
 * touch controls therefore run directly on the UI thread or post their work to the dispatcher. A
 * cancelled export closes the window with DialogResult false. A completed export relabels the
 * button OK, and the next click closes the window with true.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace ContentManager.UI.Contents
{
   public partial class ExportContentFeedDialog : Window
   {
      readonly ContentFeedExporter _exporter;
      bool _completed;
      public ExportContentFeedDialog(ICollection<FeedContext> feedContexts, string filePath)
      {
         InitializeComponent();

         // Hook to linked member's events.
         _exporter = new ContentFeedExporter(feedContexts, filePath);
         _exporter.ReportProgress += Exporter_ReportProgress;
         _exporter.GatheringData += Exporter_GatheringData;
         _exporter.Complete += Exporter_Complete;
         _exporter.Cancel += Exporter_Cancel;
         _exporter.SavingFile += Exporter_SavingFile;
         _exporter.Error += Exporter_Error;
         _exporter.RetrievalComplete += Exporter_RetrievalComplete;
         _exporter.Start();
      }

      void Exporter_SavingFile(object sender, EventArgs e)
      {
         ShowMessage("Saving file for exported content feed data.");
      }

      void Exporter_Complete(object sender, EventArgs e)
      {
         Complete();
      }

      void Exporter_Cancel(object sender, EventArgs e)
      {
         Cancel();
      }

      void Exporter_RetrievalComplete(object sender, RetrievalCompleteEventArgs e)
      {
         // Setting ContinueOperation lets the user decide whether to go on with partial data; when
         // there are no errors it is left unchanged.
         if (e.HasError)
         {
            var result = MessageBox.Show("There were errors retrieving the content feed data, so the resulting file may be incomplete. Continue anyway?", "Error Retrieving Data", MessageBoxButton.YesNo);
            e.ContinueOperation = result == MessageBoxResult.Yes;
         }
      }

      void Exporter_Error(object sender, ErrorEventArgs e)
      {
         ShowMessage("An error occurred: " + e.Exception.Message);
      }

      void Exporter_ReportProgress(object sender, ExportProgressEventArgs e)
      {
         Action action = () => Progress.Value = e.Progress;
         if (Dispatcher.CheckAccess())
         {
            action();
         }
         else
         {
            Dispatcher.BeginInvoke(action);
         }
      }

      void Exporter_GatheringData(object sender, EventArgs e)
      {
         ShowMessage("Gathering content feed data.");
      }

      public void ShowMessage(string message)
      {
         if (!Dispatcher.CheckAccess())
         {
            Dispatcher.BeginInvoke(new Action(() => ShowMessage(message)));
            return;
         }

         MessageBlock.Text = message;
      }

      /// <summary>
      /// Acts as the OK button once _completed is set; before that, a click stops the exporter and
      /// closes the dialog as cancelled.
      /// </summary>
      void CancelButton_Click(object sender, RoutedEventArgs e)
      {
         if (_completed)
         {
            DialogResult = true;
            Close();
            return;
         }
         _exporter.Stop();
         Cancel();
      }

      void Cancel()
      {
         Action action = () =>
         {
            DialogResult = false;
            Close();
         };
         if (Dispatcher.CheckAccess())
         {
            action();
         }
         else
         {
            Dispatcher.BeginInvoke(action);
         }
      }

      void Complete()
      {
         Action action = () =>
         {
            ShowMessage("Export completed successfully.");
            CancelButton.Content = "OK";
            // Set on the UI thread, the same thread that reads it in CancelButton_Click.
            _completed = true;
         };
         if (Dispatcher.CheckAccess())
         {
            action();
         }
         else
         {
            Dispatcher.BeginInvoke(action);
         }
      }
   }
}

/*
 * Helpers for choosing CSV file paths and writing CSV text. ShowSaveFileDialog uses the Win32
 * dialog and passes back its nullable result. The two WinForms variants return a plain bool and
 * hand back null on cancel. WriteRow, WriteValue and WriteSeparator build rows in which every
 * value is quoted and embedded quotes are doubled. ExportSearchResults uses these writers to
 * produce a three-column file of search results.
 */
using ContentManager.UI.Search;
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Control = System.Windows.Forms.Control;
using DialogResult = System.Windows.Forms.DialogResult;
using SaveFileDialog = Microsoft.Win32.SaveFileDialog;
using ContentManager.UI.ViewModels.Search;

namespace ContentManager.UI.Utilities
{
   public static class ExportToCsvUtils
   {
      public static bool? ShowSaveFileDialog(string caption, string defaultFileName, out string savedFilePath)
      {
         // Stays empty unless the user confirms, so callers must check the returned value before
         // using the path.
         savedFilePath = string.Empty;
         var dialog = new SaveFileDialog
         {
            Title = caption,
            FileName = defaultFileName,
            DefaultExt = ".csv",
            // Create filter with three parts:
            // 1. what to call *.csv
            // 2. semi-colon delimited list of allowed extensions
            // 3. all files pattern
            Filter = "Comma separated files (.csv)|*.csv;*.txt|" +
                     "All Files|*.*",
            CheckPathExists = true,
            OverwritePrompt = true,
         };
         // Null or false means the dialog closed without a file being chosen.
         bool? dialogResult = dialog.ShowDialog();
         if (dialogResult == true)
         {
            savedFilePath = dialog.FileName;
         }
         return dialogResult;
      }

      public static bool ShowWinFormsSaveFileDialog(string caption, out string fileName)
      {
         // The using block disposes the WinForms dialog after its result has been read.
         using (var saveFileDialog = new System.Windows.Forms.SaveFileDialog
         {
            DefaultExt = ".csv",
            Filter = "CSV files (*.csv;*.txt)|*.csv;*.txt|All files (*.*)|*.*",
            FilterIndex = 0,
            OverwritePrompt = true,
            Title = caption,
         })
         {
            bool retVal = saveFileDialog.ShowDialog() == DialogResult.OK;
            fileName = retVal ? saveFileDialog.FileName : null;
            return retVal;
         }
      }
       
      public static bool ShowWinFormsOpenFileDialog(string caption, out string fileName)
      {
         var openFileDialog = new System.Windows.Forms.OpenFileDialog
         {
            Title = caption,
            DefaultExt = ".csv",
            Filter = "CSV files (*.csv;*.txt)|*.csv;*.txt|All files (*.*)|*.*",
            CheckFileExists = true,
            CheckPathExists = true,
            FilterIndex = 0,
            Multiselect = false,
         };
         using (openFileDialog)
         {
            bool retVal = openFileDialog.ShowDialog() == DialogResult.OK;
            fileName = retVal ? openFileDialog.FileName : null;
            return retVal;
         }
      }

      public static void WriteRow(System.Collections.Generic.IEnumerable<string> values, TextWriter textWriter)
      {
         // If the sequence is empty or its first value is null, nothing but a line break is
         // written. Example: the values a and b"c give "a","b""c".
         string firstValue = values.FirstOrDefault();
         if (firstValue != null)
         {
            WriteValue(firstValue, textWriter);
            var additionalValues = values.Skip(1);
            foreach (var value in additionalValues)
            {
               WriteSeparator(textWriter);
               WriteValue(value, textWriter);
            }
         }
         textWriter.WriteLine();
      }

      public static void WriteValue(string value, TextWriter textWriter)
      {
         // Quoting every value lets commas and line breaks sit inside a field, and doubling quotes
         // stops them ending it. Example: say "hi" becomes "say ""hi""". A null value throws here.
         string encodedValue = value.Replace("\"", "\"\"");
         textWriter.Write("\"");
         textWriter.Write(encodedValue);
         textWriter.Write("\"");
      }

      public static void WriteSeparator(TextWriter textWriter)
      {
         textWriter.Write(',');
      }

      /// <summary>
      /// Writes a header row, then one quoted three-field row for each result.
      /// </summary>
      public static void ExportSearchResults(string exportFilePath, System.Collections.Generic.IEnumerable<SearchResultViewModel> searchResults)
      {
         // StreamWriter creates or overwrites the file; the using block flushes and closes it even
         // if writing throws.
         using (TextWriter textWriter = new StreamWriter(exportFilePath))
         {
            // Write headers.
            string[] headers = { "Item", "Type", "Location" };
            WriteRow(headers, textWriter);

            // Write search results.
            foreach (SearchResultViewModel item in searchResults)
            {
               // Null properties are written as empty strings because WriteValue cannot take null.
               WriteValue(item.Item ?? string.Empty, textWriter);
               WriteSeparator(textWriter);
               WriteValue(item.Type ?? string.Empty, textWriter);
               WriteSeparator(textWriter);
               WriteValue(item.Location ?? string.Empty, textWriter);
               textWriter.WriteLine();
            }
         }
      }
   }
}

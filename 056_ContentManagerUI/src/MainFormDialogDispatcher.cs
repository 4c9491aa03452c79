/*
 * Opens the main form's file, folder, message, property, import and condition dialogs on behalf of
 * callers that only see IMainFormDialogDispatcher. Many methods forward to DialogHelper,
 * EntityPropertiesForm or ContentPropertiesFormFactory, passing the owner form where those helpers
 * take one. The import, sign app and conflict dialogs are built here and disposed when the method
 * ends. Out parameters and edited objects are filled only when the user confirms with OK;
 * otherwise callers get the defaults set at the top of each method.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.DataModel.Security;
using ContentManager.Inspector;
using ContentManager.Services;
using ContentManager.UI.Contents;
using ContentManager.UI.Forms;
using ContentManager.UI.Properties;
using ContentManager.UI.Wpf.Conditions;
using ContentManager.UI.Controls;
using ContentManager.UI.Templates;
using ContentManager.UI.Saving;
using ContentManager.UI.ViewModels.Conditions;
using ContentManager.UI.Apps;

using ZalvaTro.Download;
using ZalvaTro.Download.Context;

using ZALVATRO.ContentManagerShared.Conditions;


using static Logging;

namespace ContentManager.UI
{
    public class MainFormDialogDispatcher : IMainFormDialogDispatcher
    {
        /// <summary>
        /// The owner form is stored once and handed to the dialogs and message boxes that accept a
        /// parent window.
        /// </summary>
        public MainFormDialogDispatcher(Form owner)
        {
            Owner = owner;
        }


        /// <summary>
        /// Copies the file to the chosen location and leaves the source in place. The suggested
        /// name is fileNameInDialog when it is not blank; otherwise it is the file name of
        /// filePath, so "C:\tmp\a1.tmp" suggests "a1.tmp". Cancelling does nothing.
        /// </summary>
        public void MoveFile(string filePath, string filter, string fileNameInDialog = null)
        {
            using (SaveFileDialog dialog = new SaveFileDialog
            {
                FileName = !String.IsNullOrWhiteSpace(fileNameInDialog) ? fileNameInDialog : Path.GetFileName(filePath),
                Filter = filter
            })
            {
                if (DialogResult.OK == dialog.ShowDialog(Owner))
                {
                    try
                    {
                        // The overwrite flag matters because the save dialog has already let the
                        // user agree to replace an existing file; without it File.Copy would throw
                        // for that target.
                        File.Copy(filePath, dialog.FileName, true);
                    }
                    catch (Exception ex)
                    {
                        // Failures are logged with both paths and shown to the user, and the
                        // method then returns normally, so callers get no signal that the copy
                        // failed.
                        Logger.Error(String.Format("Unexpected error while saving file from {0} to {1}.", filePath, dialog.FileName), ex);
                        ShowErrorMessage("There was an unexpected error saving the file: " + ex.Message, "Unable to Save File");
                    }
                }
            }
        }

        public bool SaveFile(string filter, string defaultExt, string title, out string saveFilepath)
        {
            return DialogHelper.SaveFile(filter, defaultExt, title, null, Owner, out saveFilepath);
        }

        /// <summary>
        /// Returns true only when the dialog closes with OK. CheckFileExists and CheckPathExists
        /// make OK possible only for an existing file.
        /// </summary>
        public bool ShowOpenFileDialog(string defaultExt, string filter, string title, out string fileName)
        {
            bool okPressed = false;
            fileName = String.Empty;
            using (OpenFileDialog dialog = new OpenFileDialog
            {
                AddExtension = true,
                CheckFileExists = true,
                CheckPathExists = true,
                DefaultExt = defaultExt,
                Filter = filter,
                FilterIndex = 0,
                Title = title
            })
            {
                okPressed = (dialog.ShowDialog(Owner) == DialogResult.OK);
                // This is read whether or not OK was pressed, so on Cancel the caller still gets
                // the dialog's current name. Callers must test the return value before using it.
                fileName = dialog.FileName;
            }

            return okPressed;
        }

        public bool ShowFolderBrowserDialog(string description, bool showNewFolderButton, string selectedPath, out string path)
        {
            return ContentManager.UI.Forms.DialogHelper.ShowFolderBrowserDialog(description, showNewFolderButton, selectedPath, Owner, out path);
        }

        /// <summary>
        /// The dialog is driven by the content's own name and Variables plus the implicit
        /// variables. The returned dictionary comes straight from DialogHelper.
        /// </summary>
        public IDictionary<string, string> ShowVariablesDialog(
            Content c, IPlayerContext context, DatabaseSettings settings, IDictionary<string, Tuple<ILevel, string>> implicitVariables)
        {
            return DialogHelper.ShowVariablesDialog(
                c, c.Name, context, c.Variables, implicitVariables, Owner);
        }

        /// <summary>
        /// The inspector is shown modeless, so this returns at once and the viewer stays open
        /// beside the owner.
        /// </summary>
        public void ShowInspector(Report report)
        {
            new InspectorViewer(report).Show(Owner);
        }

        /// <summary>
        /// Awaits DialogHelper's download, which shows the progress message and title while the
        /// downloader runs, and passes its result through unchanged.
        /// </summary>
        public async Task<DynamicUrlDownloadResult> DownloadUsingSimpleTaskDialog(string progressMessage,
          string progressWindowTitle,
          DynamicUrlDownloader downloader)
        {
            return await ContentManager.UI.Forms.DialogHelper.DownloadUsingSimpleTaskDialog(progressMessage, progressWindowTitle, downloader, Owner);
        }

        public bool EditEntity(ILevel entity, IDataProviderHelper dataHelper, AccessControlList acl)
        {
            return EntityPropertiesForm.EditEntity(entity, dataHelper, acl);
        }


        public bool EditFormatTemplateProperties(FormatTemplate ft, IDataProviderHelper dataHelper, IPlayerContext context)
        {
            return DialogHelper.EditFormatTemplateProperties(ft, dataHelper, context);
        }

        public bool EditFormatTemplateRegionProperties(FormatTemplateRegion ftr, IDataProviderHelper dataHelper, IPlayerContext context, ScheduledFormatTemplateRegion scheduledRegion)
        {
            return DialogHelper.EditFormatTemplateRegionProperties(ftr, dataHelper, context, scheduledRegion);
        }

        public bool EditFormatTemplate(
            FormatTemplate ft, IDataProviderServiceContainer container, IPlayerContext context, bool showProperties, OperationChecker opChecker)
        {
            return DialogHelper.EditFormatTemplate(ft, container, context, showProperties, opChecker);
        }

        /// <summary>
        /// The dialog is loaded from the app with Read, and edits are copied back into the same app
        /// object with Write only on OK. Cancel leaves the app untouched and returns false.
        /// </summary>
        public bool EditSignApp(SignApp app, IDataProviderHelper dataHelper, IPlayerContext context)
        {
            bool ok = false;
            using (ContentManager.UI.Apps.SignAppPropertiesDialog dlg = new ContentManager.UI.Apps.SignAppPropertiesDialog(dataHelper, context))
            {
                dlg.Read(app);
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    dlg.Write(app);
                    ok = true;
                }
            }

            return ok;
        }

        /// <summary>
        /// The outs start as an empty list and null, so a cancelled dialog still gives callers a
        /// non-null selection. They are replaced with the dialog's choices only on OK.
        /// </summary>
        public bool ShowContentImportDialog(IEnumerable<Content> contents,
                                                 IDataProviderHelper dataHelper,
                                                 Guid selectedCategoryId,
                                                 out IEnumerable<Content> selectedContents,
                                                 out ContentCategory category)
        {
            selectedContents = new List<Content>();
            category = null;
            bool okPressed = false;
            using (ContentManager.UI.Contents.SelectContentsImportDialog dlg = new ContentManager.UI.Contents.SelectContentsImportDialog(dataHelper, selectedCategoryId))
            {
                dlg.ContentsListBoxCaption = "Select contents to import:";

                // ToList enumerates the supplied sequence once and gives the dialog its own list.
                dlg.Contents = contents.ToList();
                // Every supplied content starts checked, so confirming without changes selects all
                // of them.
                dlg.CheckAll();

                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    category = dlg.SelectedCategory;
                    selectedContents = dlg.SelectedContents;
                    okPressed = true;
                }
            }

            return okPressed;
        }

        /// <summary>
        /// Follows the same pattern as the content import: an empty list and null on cancel, every
        /// template checked at first, and the dialog's category and checked templates on OK.
        /// </summary>
        public bool ShowTemplateImportDialog(IEnumerable<FormatTemplate> templates,
                                                IDataProviderHelper dataHelper,
                                                Guid selectedCategoryId,
                                                out IEnumerable<FormatTemplate> selectedTemplates,
                                                out FormatTemplateCategory templateCategory)
        {
            selectedTemplates = new List<FormatTemplate>();
            templateCategory = null;
            bool okPressed = false;
            using (ContentManager.UI.Templates.SelectTemplatesImportDialog dlg = new ContentManager.UI.Templates.SelectTemplatesImportDialog(dataHelper, selectedCategoryId))
            {
                dlg.TemplatesListBoxCaption = "Select templates to import:";

                dlg.FormatTemplates = templates.ToList();
                dlg.CheckAll();

                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    templateCategory = dlg.SelectedCategory;
                    selectedTemplates = dlg.SelectedTemplates;
                    okPressed = true;
                }
            }

            return okPressed;
        }

        /// <summary>
        /// The app and its category stay null unless the import dialog closes with OK.
        /// </summary>
        public bool ShowAppImportDialog(DynamicUrl appLocation, IDataProviderHelper dataHelper, Guid selectedCategoryId, out SignApp app, out SignAppCategory appCategory)
        {
            app = null;
            appCategory = null;
            bool okPressed = false;
            using (ContentManager.UI.Apps.AppImportDialog dlg = new ContentManager.UI.Apps.AppImportDialog(appLocation, dataHelper, selectedCategoryId))
            {
                if (DialogResult.OK == dlg.ShowDialog())
                {
                    app = dlg.App;
                    appCategory = dlg.SelectedCategory;
                    okPressed = true;
                }
            }

            return okPressed;
        }

        /// <summary>
        /// Awaits the properties form from ContentPropertiesFormFactory and returns its result
        /// unchanged.
        /// </summary>
        public async Task<bool> EditContentAsync(string caption, Content c, AccessControlList acl, IDataProviderHelper dataHelper,
                                        IEnumerable<Guid> visibleContentIds, ScheduledContent sc, WormholePropertyType wormholePropertyType)
        {
            return await ContentPropertiesFormFactory.EditEntity(
                c, acl, caption, dataHelper, visibleContentIds, sc, wormholePropertyType);
        }

        /// <summary>
        /// Builds a conditions view model over the content and shows the conditions dialog. The
        /// content's Condition is replaced only when the dialog returns true; null or false leaves
        /// it as it was and returns false.
        /// </summary>
        public bool EditTemplateOrContentOrAppCondition(Content c, IDataProviderService dataProvider, CloudLabelRetrievalSettings labelSettings)
        {
            bool ok = false;
            var viewModel = new ContentConditionsViewModel(c, dataProvider, labelSettings);

            var dlgResult = ShowConditionsDialog(viewModel, out var result);
            // A null result is treated the same as false.
            if (dlgResult.HasValue && dlgResult.Value)
            {
                c.Condition = result;
                ok = true;
            }

            return ok;
        }

        public void ViewContentItem(string caption, Content c, AccessControlList acl, IDataProviderHelper dataHelper, IEnumerable<Guid> visibleContentIds)
        {
            ContentPropertiesFormFactory.ViewEntity(c, acl, caption, dataHelper, visibleContentIds);
        }

        /// <summary>
        /// Returns true only when the conflict form closes with OK; the using block still disposes
        /// the form after the return value is computed.
        /// </summary>
        public bool ShowImportConflictForm(ICollection<Conflict> conflicts)
        {
            using (ConflictForm conflictsForm = new ConflictForm(conflicts))
            {
                return DialogResult.OK == conflictsForm.ShowDialog();
            }
        }

        /// <summary>
        /// These five message helpers forward to DialogHelper with Owner as the parent. The
        /// cancelable prompt passes through a nullable result rather than a plain bool.
        /// </summary>
        public void ShowErrorMessage(string message, string caption) => DialogHelper.ShowErrorMessage(message, caption, Owner);
        public void ShowWarningMessage(string message, string caption) => DialogHelper.ShowWarningMessage(message, caption, Owner);
        public void ShowInformationMessage(string message, string caption) => DialogHelper.ShowInformationMessage(message, caption, Owner);
        public bool ShowPromptMessage(string message, string caption) => DialogHelper.ShowPromptMessage(message, caption, Owner);
        public bool? ShowCancelablePromptMessage(string message, string caption) => DialogHelper.ShowCancelablePromptMessage(message, caption, Owner);

        /// <summary>
        ///  The Owner to use for dialogs.
        /// </summary>
        private Form Owner { get; }

        /// <summary>
        /// Displays the Condition Label dialog
        /// </summary>
        /// <param name="viewModel"></param>
        /// <param name="result"></param>
        /// <returns></returns> 
        private bool? ShowConditionsDialog(ConditionsViewModel viewModel, out BooleanValue result)
        {
            // result stays null unless the dialog returns true. The raw nullable result is handed
            // back so the caller applies its own test.
            result = null;
            var dialog = new ConditionsDialog(viewModel);
            // ShowFromWinForms parents the WPF dialog to the WinForms owner.
            var dlgResult = dialog.ShowFromWinForms(Owner);
            if (dlgResult.HasValue && dlgResult.Value)
            {
                // The edited condition is read from the view model, not the dialog, and only after
                // a true result.
                result = viewModel.Condition;
            }

            return dlgResult;
        }
    }
}

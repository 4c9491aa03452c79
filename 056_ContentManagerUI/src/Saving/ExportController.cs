/*
 * Drives the export of contents or templates to a library file. Each public method looks up the
 * visible ids and asks the dispatcher which items to export. It then hands that selection to a
 * private method. The private method clones and prepares the items, checks their supporting files,
 * lets the user continue or drop items with missing files, and saves to a chosen path. All user
 * interaction goes through the IExportDialogDispatcher given to the constructor.
 */
using ContentManager.DataModel;
using ZALVATRO.ContentManagerShared.Export;
using SharedContentLibrary = ZALVATRO.ContentManagerShared.Export.ContentLibrary;

namespace ContentManager.UI.Saving
{
    public class ExportController
    {
        public ExportController(IExportDialogDispatcher dialogDispatcher)
        {
            DialogDispatcher = dialogDispatcher;
        }

        public void ExportContentLibrary(IEnumerable<Guid> visibleContentIds, Services.IDataProviderService dataProvider)
        {
            IList<Content> contentsToExport = new List<Content>();

            // Ids that the provider cannot resolve are skipped without notice.
            foreach (var id in visibleContentIds)
            {
                var content = dataProvider.FindContent(id);
                if (content is not null)
                {
                    contentsToExport.Add(content);
                }
            }

            // With no settings the workflow counts as off, so no status is added to names in the
            // picker.
            var isWorkingCopyEnabled = dataProvider.Settings?.WorkflowEnabled ?? false;
            // Nothing is exported if the user cancels the selection dialog.
            if (DialogDispatcher.ShowExportContentLibraryDialog(contentsToExport, isWorkingCopyEnabled, out var selectedContents))
            {
                CreateContentLibrary(selectedContents, dataProvider);
            }
        }

        private void CreateContentLibrary(IEnumerable<Content> sourceContents, Services.IDataProviderService dataProvider)
        {
            var allContents = new List<Content>();
            // Each selected content is added first, and then AddSubContent receives that content
            // together with the same growing list.
            foreach (var content in sourceContents)
            {
                allContents.Add(content);
                SharedContentLibrary.AddSubContent(dataProvider, allContents, content);
            }

            // resolve content urls for export / clear content references
            var clonedContents = new List<Content>();
            foreach (var content in allContents)
            {
                // The preparation steps below act on this clone, not on the instance that the
                // provider returned.
                var cloned = (Content)content.Clone();

                SharedContentLibrary.ClearContentReferences(cloned);

                SharedContentLibrary.ResolveContentUrls(cloned, dataProvider);

                WorkflowUtils.SetAsNewIndependentItem(cloned);
                clonedContents.Add(cloned);
            }

            // check for missing supporting files
            var missingFiles = SharedContentLibrary.CheckSupportingFiles(clonedContents, dataProvider);

            // warn about potentially missing files
            var success = !missingFiles.Any();
            // When files are missing, export goes on only if the user accepts the dialog.
            // Excluding then removes the affected items, which takes effect only when the
            // dictionary's keys equal entries of clonedContents.
            if (!success && DialogDispatcher.ShowMissingFilesDialog(missingFiles, out bool excludeItems))
            {
                success = true; // okay to continue

                if (excludeItems)
                {
                    foreach (var item in missingFiles.Keys)
                    {
                        clonedContents.Remove(item);
                    }
                }
            }

            // A cancelled save prompt ends the export without writing anything.
            if (success && DialogDispatcher.SaveFile(SharedContentLibrary.FileDialogFilter, ".cl", "Export Content Library", out string? saveFilepath))
            {
                SharedContentLibrary.Save(saveFilepath, clonedContents, dataProvider);
            }
        }

        /// <summary>
        /// Follows the same flow as ExportContentLibrary, but for templates and without workflow
        /// status in the picker.
        /// </summary>
        public void ExportTemplateLibrary(IEnumerable<Guid> visibleTemplateIds, Services.IDataProviderService dataProvider)
        {
            var templatesToExport = new List<FormatTemplate>();

            foreach (var id in visibleTemplateIds)
            {
                var template = dataProvider.FindTemplate(id);
                if (template is not null)
                {
                    templatesToExport.Add(template);
                }
            }

            if (DialogDispatcher.ShowExportTemplateLibraryDialog(templatesToExport, out var selectedTemplates))
            {
                CreateTemplateLibrary(selectedTemplates, dataProvider);
            }
        }

        /// <summary>
        /// Unlike contents, templates are cloned and have their URLs resolved, but no sub-items are
        /// gathered, no references are cleared and no workflow state is reset.
        /// </summary>
        private void CreateTemplateLibrary(IEnumerable<FormatTemplate> templates, Services.IDataProviderService dataProvider)
        {
            var clonedTemplates = new List<FormatTemplate>();
            foreach (var template in templates)
            {
                var cloned = (FormatTemplate)template.Clone();
                SharedContentLibrary.ResolveContentUrls(cloned, dataProvider);
                clonedTemplates.Add(cloned);
            }

            var missingFiles = FormatTemplateLibrary.CheckSupportingFiles(clonedTemplates, dataProvider);

            var success = !missingFiles.Any();
            if (!success && DialogDispatcher.ShowMissingFilesDialog(missingFiles, out bool excludeItems))
            {
                success = true; // okay to continue

                if (excludeItems)
                {
                    foreach (FormatTemplate item in missingFiles.Keys)
                    {
                        clonedTemplates.Remove(item);
                    }
                }
            }

            if (success && DialogDispatcher.SaveFile(FormatTemplateLibrary.FileDialogFilter, FormatTemplateLibrary.DefaultExtension, "Export Template Library", out string? saveFilepath))
            {
                FormatTemplateLibrary.Save(saveFilepath, clonedTemplates.ToList(), dataProvider);
            }
        }

        private IExportDialogDispatcher DialogDispatcher { get; }
    }
}

/*
 * Declares the dialogs the main form opens through a dispatcher: file and folder pickers, editors
 * for levels, format templates, regions, apps and content, import dialogs and an import conflict
 * form. Message boxes come from the inherited IMessageBoxDispatcher. Edit methods report their
 * outcome as a bool, and import methods return the chosen items through out parameters, so callers
 * get results without touching form types.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using ContentManager.DataModel;
using ContentManager.Services;
using ContentManager.DataModel.Apps;
using ZALVATRO.ContentManagerShared.Conditions;
using ContentManager.DataModel.Security;

namespace ContentManager.UI
{
    public interface IMainFormDialogDispatcher : IMessageBoxDispatcher
    {
        bool SaveFile(string filter, string defaultExt, string title, out string saveFilepath);
        /// <summary>
        /// MoveFile returns nothing, and fileNameInDialog defaults to null when the caller omits
        /// it.
        /// </summary>
        void MoveFile(string filePath, string filter, string fileNameInDialog = null);
        bool ShowOpenFileDialog(string defaultExt, string filter, string title, out string fileName);
        bool ShowFolderBrowserDialog(string description, bool showNewFolderButton, string selectedPath, out string path);
        /// <summary>
        /// Returns a map from string to string, and implicitVariables maps each name to a level
        /// paired with a string.
        /// </summary>
        IDictionary<string, string> ShowVariablesDialog(Content c, IPlayerContext context, DatabaseSettings settings, IDictionary<string, Tuple<ILevel, string>> implicitVariables);
        void ShowInspector(Inspector.Report report);
        /// <summary>
        /// Takes a DynamicUrlDownloader together with progress text and a window title, and yields
        /// a DynamicUrlDownloadResult through a task.
        /// </summary>
        Task<DynamicUrlDownloadResult> DownloadUsingSimpleTaskDialog(string progressMessage, string progressWindowTitle, DynamicUrlDownloader downloader);
        bool EditEntity(ILevel entity, IDataProviderHelper dataHelper, AccessControlList acl);
        bool EditFormatTemplateProperties(FormatTemplate ft, IDataProviderHelper dataHelper, IPlayerContext context);
        bool EditFormatTemplateRegionProperties(FormatTemplateRegion ftr, IDataProviderHelper dataHelper, IPlayerContext context, ScheduledFormatTemplateRegion scheduledRegion);
        bool EditFormatTemplate(FormatTemplate ft, IDataProviderServiceContainer container, IPlayerContext context, bool showProperties, OperationChecker opChecker);
        bool EditSignApp(SignApp app, IDataProviderHelper dataHelper, IPlayerContext context);
        /// <summary>
        /// Import dialogs take the id of a selected category and return both the chosen items and a
        /// category through out parameters.
        /// </summary>
        bool ShowContentImportDialog(IEnumerable<Content> contents, IDataProviderHelper dataHelper, Guid selectedCategoryId, out IEnumerable<Content> selectedContents, out ContentCategory category);
        bool ShowTemplateImportDialog(IEnumerable<FormatTemplate> templates, IDataProviderHelper dataHelper, Guid selectedCategoryId, out IEnumerable<FormatTemplate> selectedTemplates, out FormatTemplateCategory templateCategory);
        bool ShowAppImportDialog(DynamicUrl appLocation, IDataProviderHelper dataHelper, Guid selectedCategoryId, out SignApp app, out SignAppCategory appCategory);
        /// <summary>
        /// The only asynchronous editor in this interface, and the only one that also takes
        /// scheduled content and a WormholePropertyType.
        /// </summary>
        Task<bool> EditContentAsync(string caption, Content c, AccessControlList acl, IDataProviderHelper dataHelper, IEnumerable<Guid> visibleContentIds, ScheduledContent sc, WormholePropertyType wormholePropertyType);
        bool EditTemplateOrContentOrAppCondition(Content c, IDataProviderService dataProvider, CloudLabelRetrievalSettings labelSettings);
        void ViewContentItem(string caption, Content c, AccessControlList acl, IDataProviderHelper dataHelper, IEnumerable<Guid> visibleContentIds);
        bool ShowImportConflictForm(ICollection<Conflict> conflicts);
    }
}

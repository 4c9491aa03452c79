/*
 * Wraps folder selection and two async download operations in WinForms dialogs. Each download
 * helper starts its work first. Unless the returned task has already faulted, it then passes the
 * task and its cancellation source to a modeless SimpleTaskDialog centered over the parent, and
 * forwards progress reports to the dialog's Progress. The awaited task's result or exception goes
 * back to the caller, and the dialog and cancellation source are disposed when the method returns.
 */
using ContentManager.UI.Forms.Controls;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using ZalvaTro.UtilWpf.ViewModels.Fonts;
using ZALVATRO.PlayerCache;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ContentManager.UI.Forms
{
    public static class DialogHelper
    {
        public static bool ShowFolderBrowserDialog(string description, bool showNewFolderButton, string selectedPath, IWin32Window owner, out string path)
        {
            path = string.Empty;

            var dlg = new FolderBrowserDialog
            {
                Description = description,
                ShowNewFolderButton = showNewFolderButton,
                SelectedPath = selectedPath
            };

            using (dlg)
            {
                bool result = dlg.ShowDialog(owner) == DialogResult.OK;
                // SelectedPath is copied even when the user cancels, so callers must check the
                // return value rather than the path.
                path = dlg.SelectedPath;
                return result;
            }
        }

        public static async Task<DynamicUrlDownloadResult> DownloadUsingSimpleTaskDialog(string progressMessage, string progressWindowTitle, DynamicUrlDownloader downloader, Form parent)
        {
            using var cts = new CancellationTokenSource();

            using var taskDialog = new SimpleTaskDialog
            {
                Message = progressMessage,
                Text = progressWindowTitle
            };

            // Progress<T> captures the synchronization context current at construction, so when
            // called on the UI thread the percentage updates run there.
            var progress = new Progress<DynamicUrlDownloaderProgressEventArgs>(x => taskDialog.Progress = x.PercentComplete);
            var task = downloader.ExecuteAsync(progress, cts.Token);
            // A task that already faulted skips the dialog entirely; awaiting it below rethrows
            // its exception to the caller.
            if (!task.IsFaulted)
            {
                taskDialog.SetTask(task, cts);
                UiUtil.CenterFormInParent(taskDialog, parent);
                taskDialog.Show(parent);
            }
            // The using declarations end at method exit, so the dialog and token source are
            // disposed only after the download completes or throws.
            return await task;
        }
        
        public static async Task DownloadCustomFontsUsingSimpleTaskDialog(ICollection<FontFamilyExtended> fonts, IPlayerContext context, IPlayerDownloadService downloadService, Form parent)
        {
            // Returns without showing any dialog when no font download is needed.
            if (!FontUtil.NeedDownloadFonts(context))
                return;

            using var cts = new CancellationTokenSource();

            using var taskDialog = new SimpleTaskDialog
            {
                Message = "Downloading custom fonts.",
                Text = "Font Download"
            };

            // This progress reports a plain int, which is applied to the dialog unchanged.
            var progress = new Progress<int>(x => taskDialog.Progress = x);
            var task = FontUtil.AddCustomFontFamilies(fonts, context, downloadService, progress, cts.Token);
            if (!task.IsFaulted)
            {
                taskDialog.SetTask(task, cts);
                UiUtil.CenterFormInParent(taskDialog, parent);
                taskDialog.Show(parent);
            }
            await task;
        }
    }
}

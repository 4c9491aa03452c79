/*
 * Builds upload view models for content that could be put into a cloud content library, then
 * rewrites the URLs of uploaded items. GetUploads walks the given contents and recurses into
 * categories. It marks each leaf as not uploadable, already in the cloud, or editable (possibly
 * through a working copy). It then asks the user whether approved items may be edited and sorts
 * the result. UpdateContentUrls later takes those view models and, for each one flagged
 * IsUploaded, gives its content the new path, producing pairs of updated and source content.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;

namespace ContentManager.UI
{
    class CloudUploadController
    {
        public CloudUploadController(Shared.Settings.CloudAccessSettings settings, OperationChecker opChecker, IPlayerContext context, Services.IDataProviderHelper dataHelper, IMainFormDialogDispatcher dialogDispatcher)
        {
            // Settings is checked explicitly because its members are read on the next line, before
            // any of the assignment-time null checks run.
            if (settings == null) throw new ArgumentNullException(nameof(settings));

            this.Client = ZALVATRO.CloudClient.ContentLibrary.ContentLibraryClientFactory.CreateContentLibraryClient(settings.BaseUrl, settings.TokenContainer, settings.CompanyId);
            this.OpChecker = opChecker ?? throw new ArgumentNullException(nameof(opChecker));
            this.Context = context ?? throw new ArgumentNullException(nameof(context));
            this.DataHelper = dataHelper ?? throw new ArgumentNullException(nameof(dataHelper));
            this.DialogDispatcher = dialogDispatcher ?? throw new ArgumentNullException(nameof(dialogDispatcher));
        }

        private ZALVATRO.CloudClient.ContentLibrary.IContentLibraryClient Client { get; }
        private OperationChecker OpChecker { get; }
        private IPlayerContext Context { get; }
        private Services.IDataProviderHelper DataHelper { get; }
        private IMainFormDialogDispatcher DialogDispatcher { get; }

        /// <summary>
        /// Get a list of <see cref="UploadItemViewModel"/> objects based on contents and observe sortDefinitions to sort the list
        /// </summary>
        /// <param name="contents"></param>
        /// <param name="sortDefinitions"></param>
        /// <returns></returns>
        public IEnumerable<ViewModels.Cloud.ContentLibrary.UploadItemViewModel> GetUploads(IEnumerable<DataModel.Content> contents, IEnumerable<Tuple<Func<DataModel.Content, object>, ListSortDirection>> sortDefinitions)
        {
            if (contents == null) throw new ArgumentNullException(nameof(contents));

            // create items
            var items = new Dictionary<DataModel.Content, ViewModels.Cloud.ContentLibrary.UploadItemViewModel>();
            // The recursive overload fills the dictionary; keying by content means an item reached
            // twice, for example through two categories, yields one view model.
            this.GetUploads(contents, items);

            // handle approved items that needs a workflow item
            if( items.Values.Any(i => i.NeedsWorkingCopy) )
            {
                var okToProceed = this.DialogDispatcher.ShowCancelablePromptMessage("You are about to edit items that are already approved. Changing the item path will require approval once more. Are you sure you would like to proceed?", "Workflow Items");
                // A null answer means the prompt was cancelled: the method then returns null
                // rather than an empty sequence, so callers must handle null.
                if (okToProceed is null) return null;
                if (!okToProceed.Value)
                {
                    // look for items that needs to change and skip them, updating their messages
                    foreach (var item in items.Values)
                        if (item.NeedsWorkingCopy)
                        {
                            // The item stays in the returned list; only its flag changes and its
                            // message tells the user it was skipped.
                            item.NeedsWorkingCopy = false;
                            item.InfoMessage = "Approved item skipped";
                        }
                }
            }

            // Sorting is applied last, after the prompt may have changed flags and messages.
            return Sort(items.Values, sortDefinitions);
        }

        /// <summary>
        /// Update urls for all upload item
        /// </summary>
        /// <param name="items"><see cref="ViewModels.Cloud.ContentLibrary.UploadItemViewModel"/></param>
        /// <returns>Updated contents - Tuple(updatedContent, sourceContent)</returns>
        public IEnumerable<Tuple<DataModel.Content, DataModel.Content>> UpdateContentUrls(IEnumerable<ViewModels.Cloud.ContentLibrary.UploadItemViewModel> items)
        {
            if (items == null) throw new ArgumentNullException(nameof(items));

            var result = new List<Tuple<DataModel.Content, DataModel.Content>>();
            // Only items with IsUploaded set are returned; the new DynamicUrl takes its path from
            // item.Url but keeps the old Behavior.
            foreach (var item in items)
                if(item.IsUploaded)
                {
                    // update url
                    var newUrl = new DataModel.DynamicUrl { Path = item.Url, Behavior = item.Content.DynamicUrl.Behavior };
                    // get a working copy of the content
                    var newContent = item.NeedsWorkingCopy ? (DataModel.Content)this.DataHelper.CreateWorkingCopy(item.Content) : item.Content;
                    // Without a working copy the original content is modified in place, so both
                    // tuple members are the same instance.
                    newContent.DynamicUrl = newUrl;
                    // Pairs are (updated, source): with a working copy, for example, Item1 is the
                    // copy carrying the new URL and Item2 is the untouched original.
                    result.Add(Tuple.Create(newContent, item.Content));
                }
            return result;
        }

        /// <summary>
        /// Categories get no view model of their own; their Nodes are walked recursively, so only
        /// leaf contents appear in the dictionary.
        /// </summary>
        private void GetUploads(IEnumerable<DataModel.Content> contents, IDictionary<DataModel.Content, ViewModels.Cloud.ContentLibrary.UploadItemViewModel> items)
        {
            foreach (var c in contents)
                if (!items.ContainsKey(c))
                    if (c is DataModel.ContentCategory cat) this.GetUploads(cat.Nodes.Cast<DataModel.Content>().ToList(), items);
                    else
                    {
                        // Starts true and is cleared only when the content is both an allowed type
                        // and editable; otherwise the item gets an error message.
                        var notUploaded = true;
                        // create vim
                        var vim = new ViewModels.Cloud.ContentLibrary.UploadItemViewModel(c);
                        // if url based
                        if (IsAllowedContent(c) &&
                            // we can edit it
                            this.OpChecker.CheckEditItem(c, this.DataHelper, false, out var needsWorkingCopy))
                        {
                            // If the current URL already parses as a download URL of the cloud
                            // client, the item is labelled current and NeedsWorkingCopy stays
                            // unset. Otherwise it takes the checker's verdict.
                            notUploaded = false;
                            // if already uploaded
                            if (this.Client.TryParseDownloadUrl(DynamicUrlUtil.ToUrlString(c.DynamicUrl, Context), out _))
                                vim.InfoMessage = "Current version in Cloud";
                            else
                                // this content has to be updated
                                vim.NeedsWorkingCopy = needsWorkingCopy;
                        }
                        if (notUploaded) vim.ErrorMessage = "Cannot be uploaded";
                        // add the vim
                        items.Add(c, vim);
                    }
        }

        /// <summary>
        /// Null or empty definitions return the input order unchanged. Otherwise the first tuple
        /// chooses OrderBy or OrderByDescending, and each later tuple adds a ThenBy step on the
        /// view model's Content. Definitions (name asc, size desc) therefore sort by name, then by
        /// size descending among equal names.
        /// </summary>
        private static IEnumerable<ViewModels.Cloud.ContentLibrary.UploadItemViewModel> Sort(IEnumerable<ViewModels.Cloud.ContentLibrary.UploadItemViewModel> items, IEnumerable<Tuple<Func<DataModel.Content, object>, ListSortDirection>> sortDefinitions)
        {
            if(sortDefinitions is not null && sortDefinitions.Any())
            {
                var first = sortDefinitions.First();
                // sort
                var itemsX = first.Item2 == ListSortDirection.Descending ? items.AsQueryable().OrderByDescending(x => first.Item1(x.Content)) : items.AsQueryable().OrderBy(x => first.Item1(x.Content));
                // by extra fields
                foreach (var sort in sortDefinitions.Skip(1))
                    itemsX = sort.Item2 == ListSortDirection.Descending 
                        ? itemsX.ThenByDescending(x => sort.Item1(x.Content)) 
                        : itemsX.ThenBy(x => sort.Item1(x.Content));

                // The returned sequence is a deferred query; sorting happens each time it is
                // enumerated.
                return itemsX;
            }
            return items;
        }

        private static bool IsAllowedContent(DataModel.Content content)
        {
            var r = content.IsUrlBased() &&
                IsAllowedContentType(content) &&
                !content.DynamicUrl.IsCustomUrl &&
                !content.DynamicUrl.IsContentUrlReference;

            // The request method is tested only when the earlier checks pass; only Get and Put
            // qualify, so a Post URL makes the content not allowed.
            if (r) r = content.DynamicUrl.Method is DataModel.DynamicUrl.RequestMethod.Get or DataModel.DynamicUrl.RequestMethod.Put;

            return r;
        }

        /// <summary>
        /// Six content types are accepted; any other type, including a category, is rejected.
        /// </summary>
        private static bool IsAllowedContentType(DataModel.Content content) => content is DataModel.ImageContent ||
            content is DataModel.VideoContent ||
            content is DataModel.PowerPointContent ||
            content is DataModel.PdfContent ||
            content is DataModel.DocumentContent ||
            content is DataModel.ExcelContent;
    }
}

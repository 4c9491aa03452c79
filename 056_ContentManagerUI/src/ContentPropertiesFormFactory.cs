/*
 * Builds and runs modal property dialogs for content items. The private New method checks the
 * runtime type of a Content and the interfaces it implements, then adds matching property controls
 * to the general and advanced pages of an EntityPropertiesForm. All of these controls share one
 * IPlayerContext, and a mediator is attached at the end. The public edit, view and default-form
 * entry points follow the same sequence: every control Reads the content, the dialog is shown, and
 * on OK every control Writes back. The async EditEntity first tries to hand editing to a single
 * layout or wayfinding control and skips the full dialog when that control handles it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using ContentManager.Services;
using ContentManager.UI.LiveData;
using ContentManager.UI.PropertyControls;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using ContentManager.UI.Wpf;
using System.Threading.Tasks;
using ZALVATRO.CmCpWebShared;

namespace ContentManager.UI
{
    /// <summary>
    /// Holds no fields. The only hook it installs is the static Context_ResourcesNeeded handler,
    /// attached to each context that New creates.
    /// </summary>
    public static class ContentPropertiesFormFactory
    {
        /// <summary>
        /// Creates the base form. When an access list is given, the security tab is filled from it
        /// for this content and context; when the list is null, the security tab is hidden.
        /// </summary>
        private static EntityPropertiesForm NewEntityPropertiesForm(ExternallyReferencedLevel c, AccessControlList acl, IPlayerContext context)
        {
            EntityPropertiesForm result = new EntityPropertiesForm();
            if (acl != null)
            {
                result.ReadAccessControlList(acl, c, context);
            }
            else
            {
                result.SecurityTabPageVisible = false;
            }
            return result;
        }

        /// <summary>
        /// Uses a null access list, so the security tab is hidden. The form gets a fixed set of six
        /// controls, each sized to the source-data control's width of 382. masterPropertiesForm is
        /// dereferenced for its Mediator, so it must not be null.
        /// </summary>
        public static EntityPropertiesForm NewDetailEventListPropertiesForm(DetailEventListContent c, EntityPropertiesForm masterPropertiesForm, IPlayerContext context)
        {
            EntityPropertiesForm result = NewEntityPropertiesForm(c, null, context);
            var sourceDataControl = new UrlBasedPropertiesControl()
            {
                Context = context,
                Width = 382,
                CanBeEmpty = true,
                CanClear = true,
            };
            result.AddGeneralPropertiesControl(sourceDataControl);

            var dataFormatControl = new DataFormatControl() { Context = context, Width = sourceDataControl.Width };
            result.AddGeneralPropertiesControl(dataFormatControl);

            var joinedDataSetControl = new JoinedDataSetPropertiesControl() { Context = context, Width = sourceDataControl.Width };
            result.AddGeneralPropertiesControl(joinedDataSetControl);

            var layoutControl = new EventListLayoutPropertiesControl() { Context = context, Width = sourceDataControl.Width };
            result.AddGeneralPropertiesControl(layoutControl);

            var layoutDetailControl = new EventListDetailLayoutPropertiesControl() { Context = context, Width = sourceDataControl.Width };
            result.AddGeneralPropertiesControl(layoutDetailControl);

            var updateControl = new UpdatablePropertiesControl() { Context = context, Width = sourceDataControl.Width };
            result.AddGeneralPropertiesControl(updateControl);

            // The detail mediator wraps the master form's mediator and is set after every control
            // has been added.
            result.Mediator = new DetailPropertiesMediator(masterPropertiesForm.Mediator);
            
            return result;
        }

        /// <summary>
        /// One content item can match several of the blocks below. Matching controls are added in
        /// the order of the checks, so their order on each page follows this method. Controls sized
        /// through SizeAndAddGeneral or SizeAndAddAdvanced take cpc's width.
        /// </summary>
        private static EntityPropertiesForm New(Content c, IDataLookupHelper dataHelper, AccessControlList acl, IEnumerable<System.Guid> visibleContentIds, ScheduledContent sc)
        {
            // The workflow setting is read once and used only for the workflow configuration
            // block.
            bool allowWorkflow = dataHelper.Settings.WorkflowEnabled;

            IPlayerContext context = PlayerContext.FromScheduledContent(sc, dataHelper);
            // Each context created here gets the static handler, which fills the requested
            // resources through a download-service retriever.
            context.ResourcesNeeded += Context_ResourcesNeeded;

            EntityPropertiesForm result = NewEntityPropertiesForm(c, acl, context);
            // cpc is added first and serves as the width reference for nearly every later control.
            ContentPropertiesControl cpc = new ContentPropertiesControl() { Context = context };

            var cacpc = new ContentAdvancedPropertiesControl() { Context = context, Width = cpc.Width };
            // Only scheduled content has a parent region. Both the basic and advanced content
            // controls receive the region found from sc.
            if (sc != null)
            {
                cpc.ScheduledRegion = sc.FindParentRegion();
                cacpc.ScheduledRegion = sc.FindParentRegion();
            }
            result.AddGeneralPropertiesControl(cpc);
            result.AddAdvancedPropertiesControl(cacpc, "Advanced");

            var variablesPropertiesControl = new VariablesPropertiesControl() { Context = context };
            SizeAndAddGeneral(variablesPropertiesControl, result, cpc);

            // The condition control is given the variables control itself rather than the context,
            // and it is added right after it.
            SizeAndAddGeneral(new ConditionPropertiesControl {VariablesPropertiesControl = variablesPropertiesControl}, result, cpc);

            // ContentCategory doesn't have a displayDuration
            if (!(c is ContentCategory))
            {
                SizeAndAddGeneral(new ContentDurationPropertiesControl { Context = context }, result, cpc);
            }


            if (c.IsFileBased())
            {
                SizeAndAddGeneral(new FileBasedPropertiesControl { Context = context }, result, cpc);
            }



            if (c.IsUrlBased())
            {
                // Browse and empty/clear options come from the content's own URL rules. The file
                // filter, valid extensions and browsable types all come from the runtime content
                // type.
                var upc = new ContentManager.UI.PropertyControls.UrlBasedPropertiesControl()
                {
                    Context = context,
                    Width = cpc.Width,

                    CanBrowse = c.CanUrlReferenceFile(),
                    CanBeEmpty = c.CanUrlBeEmpty(),
                    CanClear = c.CanUrlBeEmpty(),
                    FileDialogFilter = ContentDescriptor.FileDialogFilter(c.GetType()),
                    ValidExtensions = ContentDescriptor.ValidFileExtensions(c.GetType()),
                    BrowseContentTypes = new[] { c.GetType() }
                };
                result.AddGeneralPropertiesControl(upc);
            }

            // Added only when all three conditions hold: the type supports workflow configuration,
            // workflow is enabled in settings, and the user is an administrator.
            if (c is IWorkflowConfigurationSource && allowWorkflow && dataHelper.IsAdministrator)
            {
                PropertyControls.WorkflowConfigurationControl config = new WorkflowConfigurationControl(context);
                SizeAndAddGeneral(config, result, cpc);
            }



            // ControlPanelContent is excluded from the data-format, joined-data and event-list
            // blocks, even when it matches their interface or base type.
            IDataParser dataContent = c as IDataParser;
            if (dataContent != null && !(c is ControlPanelContent))
            {
                // IsChart is true only for ChartContent, so a chart that parses data gets a
                // chart-flavoured format control.
                SizeAndAddGeneral(new DataFormatControl() {Context = context, IsChart = (c is ChartContent)}, result, cpc);
            }



            IJoinable join = c as IJoinable;
            if (join != null && !(c is ControlPanelContent))
            {
                SizeAndAddGeneral(new JoinedDataSetPropertiesControl() { Context = context }, result, cpc);
            }

            // ContentFeedContent takes its own branch inside the event-list case: a feed layout
            // control plus two controls on the Advanced tab. Every other event list gets a layout
            // control, a detail layout control and a Caching tab.
            EventListContent list = c as EventListContent;
            if (list != null && !(c is ControlPanelContent))
            {
                if (c is ContentFeedContent)
                {
                    SizeAndAddGeneral(new ContentFeedLayoutPropertiesControl() { Context = context }, result, cpc);
                    SizeAndAddAdvanced(new UseContentConditionsPropertiesControl() { Context = context }, result, cpc);
                    SizeAndAddAdvanced(new ScalingBehaviorPropertiesControl() { Context = context }, result, cpc);
                }
                else
                {
                    SizeAndAddGeneral(new EventListLayoutPropertiesControl() { Context = context }, result, cpc);
                    SizeAndAddGeneral(new EventListDetailLayoutPropertiesControl() { Context = context }, result, cpc);

                    var cachingPropertiesControl = new PropertyControls.CachingPropertiesControl() { Context = context };
                    result.AddAdvancedPropertiesControl(cachingPropertiesControl, "Caching", 1);
                }
                
            }



            // Charts also get their own Caching tab, added in the same way as for event lists.
            if (c is ChartContent)
            {
                SizeAndAddGeneral(new ChartPropertiesControl() { Context = context }, result, cpc);

                var cachingPropertiesControl = new PropertyControls.CachingPropertiesControl() { Context = context };
                result.AddAdvancedPropertiesControl(cachingPropertiesControl, "Caching", 1);
            }



            if (c is ControlPanelContent)
            {
                SizeAndAddGeneral(new ControlPanelLayoutPropertiesControl() { Context = context }, result, cpc);
            }



            if (c is MapContent)
            {
                SizeAndAddGeneral(new MapPropertiesControl() { Context = context }, result, cpc);
            }



            // Every Virtual Earth control goes to advanced pages: a Mapping tab, plus the idle
            // timer, custom HTML URL and update controls on the Advanced tab.
            if (c is VirtualEarthContent)
            {
                var veControl = new VirtualEarthPropertiesControl() { Context = context, Width = cpc.Width };
                result.AddAdvancedPropertiesControl(veControl, "Mapping", 1);

                var idleTimerControl = new IdleTimerControl() { Context = context };
                result.AddAdvancedPropertiesControl(idleTimerControl, "Advanced");

                // The file filter uses the runtime type, but the valid extensions are fixed to
                // VirtualEarthContent. No browsable content types are set here, unlike the URL
                // control above.
                var upc = new ContentManager.UI.PropertyControls.UrlBasedPropertiesControl()
                {
                    TitleText = "&Custom HTML page:",
                    Context = context,
                    Width = cpc.Width,
                    CanBrowse = c.CanUrlReferenceFile(),
                    CanBeEmpty = c.CanUrlBeEmpty(),
                    CanClear = c.CanUrlBeEmpty(),
                    FileDialogFilter = ContentDescriptor.FileDialogFilter(c.GetType()),
                    ValidExtensions = ContentDescriptor.ValidFileExtensions(typeof(VirtualEarthContent))
                };
                result.AddAdvancedPropertiesControl(upc, "Advanced");

                // IsCustomUpdatable counts VirtualEarthContent as custom when it is not a
                // stale-content provider. In that case the general-page update control further
                // down is skipped, and this one with IncludeDays is used instead.
                var updateControl = new UpdatablePropertiesControl { Context = context, IncludeDays = true };
                result.AddAdvancedPropertiesControl(updateControl, "Advanced");
            }



            if (c is HtmlContent)
            {
                SizeAndAddGeneral(new ScrollableContentPropertiesControl() { Context = context }, result, cpc);
            }



            // Every HtmlContent gets the scrollable control above. Only non-syndicated HTML also
            // gets this control; syndicated content gets the RSS control further down.
            HtmlContent html = c as HtmlContent;
            if (html != null && !(c is SyndicatedContent))
            {
                SizeAndAddGeneral(new HtmlPropertiesControl { Context = context }, result, cpc);
            }



            if (c is ILoopContent)
            {
                // Finite loop counts work like this: video that is not Flash gets true, Flash gets
                // false, and any other loop content gets true only if it is PowerPoint.
                SizeAndAddGeneral(
                    new LoopPropertiesControl
                    {
                        AllowFiniteLoopCount = c is VideoContent ? !(c is FlashContent) : (c is PowerPointContent),
                        Context = context
                    }, result, cpc);
            }



            if (c is PdfContent)
            {
                SizeAndAddGeneral(new PdfPropertiesControl() { Context = context }, result, cpc);
            }

            PowerPointContent ppt = c as PowerPointContent;
            if (ppt != null)
            {
                // PowerPoint hosted by PlayerManager skips the basic control. The advanced control
                // is always added, and it goes to the general page.
                if (ppt.Host != PowerPointHost.PlayerManager)
                {
                    SizeAndAddGeneral(new PowerPointPropertiesControl() { Context = context }, result, cpc);
                }
                SizeAndAddGeneral(new PowerPointAdvancedPropertiesControl() { Context = context }, result, cpc);
            }



            if (c is SyndicatedContent)
            {
                SizeAndAddGeneral(new RssPropertiesControl() { Context = context }, result, cpc);
            }



            if (c is YahooWeatherContent)
            {
                SizeAndAddGeneral(new WeatherPropertiesControl() { Context = context }, result, cpc);
            }



            // SlotTopperContent puts its alternate-content and update controls on an "Other"
            // advanced tab. The Is-custom helpers treat it as custom when it is not a
            // stale-content provider, so the general-page versions further down are skipped for
            // it.
            if (c is SlotTopperContent)
            {
                SizeAndAddGeneral(new SlotTopperLayoutPropertiesControl() { Context = context }, result, cpc);

                var altPropertiesControl = new AlternateContentPropertiesControl() { Context = context, Width = cpc.Width };
                result.AddAdvancedPropertiesControl(altPropertiesControl, "Other", 1);

                var updateControl = new UpdatablePropertiesControl() { Context = context, Width = cpc.Width };
                result.AddAdvancedPropertiesControl(updateControl, "Other", 1);
            }



            if (c is ClockContent)
            {
                SizeAndAddGeneral(new ClockLayoutPropertiesControl { Context = context }, result, cpc);
            }



            if (c is IAlternateContentProvider && !IsCustomAlternateContentProvider(c))
            {
                // This control takes the context through its constructor instead of the Context
                // property.
                SizeAndAddGeneral(new AlternateContentPropertiesControl(context), result, cpc);
            }



            if (c is IAssociatedContentProvider)
            {
                // This is the only place where visibleContentIds is used.
                SizeAndAddGeneral(new AssociatedContentPropertiesControl(context, visibleContentIds), result, cpc);
            }



            if (c is TextContent)
            {
                SizeAndAddGeneral(new TextPropertiesControl { Context = context }, result, cpc);
            }



            if (c is IZipCode)
            {
                SizeAndAddGeneral(new ZipCodePropertiesControl { Context = context }, result, cpc);
            }



            if (c is IUpdatable && !IsCustomUpdatable(c))
            {
                SizeAndAddGeneral(new UpdatablePropertiesControl { Context = context }, result, cpc);
            }



            if (c is TvContent)
            {
                SizeAndAddGeneral(new TvPropertiesControl { Context = context }, result, cpc);
            }



            if (c is FlashContent)
            {
                SizeAndAddGeneral(new FlashPropertiesControl { Context = context }, result, cpc);
            }



            if (c is ImageContent)
            {
                SizeAndAddGeneral(new ImagePropertiesControl { Context = context }, result, cpc);
                // The metadata control gets no context and goes to the Advanced tab.
                SizeAndAddAdvanced(new ImageMetadataPropertiesControl(), result, cpc);
            }



            VideoContent video = c as VideoContent;
            // Flash and QuickTime are excluded, even though both reach here as VideoContent. The
            // audio-muted, streaming and metadata controls are created without a context.
            if (video != null && !(video is FlashContent) && !(video is QuickTimeContent))
            {
                SizeAndAddGeneral(new VideoPropertiesControl() { Context = context }, result, cpc);
                SizeAndAddGeneral(new AudioMutedControl(), result, cpc);
                SizeAndAddGeneral(new StreamingVideoControl() { }, result, cpc);

                SizeAndAddAdvanced(new VideoMetadataPropertiesControl() { }, result, cpc);

                var subtitlesPropertiesControl = new PropertyControls.VideoSubtitlesPropertyControl() { Context = context };
                result.AddAdvancedPropertiesControl(subtitlesPropertiesControl, "Subtitles", 1);
            }

            // The mediator is chosen by a factory from the content and context. It is attached
            // only after every control has been added.
            result.Mediator = EntityPropertiesMediatorFactory.New(c, context);

            return result;
        }

        /// <summary>
        /// The retriever is built from the event's context and the global download service setting.
        /// It is disposed right after Retrieve, and the result is passed back through the event
        /// args.
        /// </summary>
        private static void Context_ResourcesNeeded(object sender, ResourcesNeededEventArgs e)
        {
            using (var retriever = new ResourceVariableRetriever(e.Context, Signage.Settings.DownloadService))
            {
                e.Resources = retriever.Retrieve();
            }
        }

        /// <summary>
        /// The form's tab placement is left unchanged; only the width is copied from the reference
        /// control.
        /// </summary>
        private static void SizeAndAddGeneral(EntityPropertiesControl control, EntityPropertiesForm form, Control cpc)
        {
            control.Width = cpc.Width;
            form.AddGeneralPropertiesControl(control);
        }

        /// <summary>
        /// This helper always targets the tab named "Advanced".
        /// </summary>
        private static void SizeAndAddAdvanced(EntityPropertiesControl control, EntityPropertiesForm form, Control cpc)
        {
            control.Width = cpc.Width;
            form.AddAdvancedPropertiesControl(control, "Advanced");
        }


        /// <summary>
        /// The caller builds and owns the form. It is not disposed here.
        /// </summary>
        public static bool EditEntity(Content c, string formCaption, IDataProviderHelper provider, EntityPropertiesForm f, ScheduledContent sc)
        {
            return EditEntityCore(c, formCaption, provider, f, sc);
        }

        /// <summary>
        /// Follows the same steps as EditEntityCore, but tries the wormhole path before showing the
        /// dialog. Every control Reads first, so a wormhole control edits current values. On OK,
        /// every control Writes, including controls the user never saw.
        /// </summary>
        private static async Task<bool> EditEntityAsync(Content c, string formCaption, IDataProviderHelper provider, EntityPropertiesForm f, ScheduledContent sc, WormholePropertyType wormholePropertyType)
        {
            f.Text = formCaption;
            f.Content = c;
            if (sc != null)
            {
                f.ScheduledContent = sc;
                var scheduledRegion = sc.FindParentRegion();
                // TemplateRegion becomes null when the scheduled content has no parent region.
                f.TemplateRegion = scheduledRegion?.Region;
            }
            foreach (EntityPropertiesControl epc in f.AllPropertiesControls)
            {
                epc.Read(c, provider);
            }
            // Runs after all controls have read, so the name is derived from the loaded values.
            f.SetContentNameFromFileName();

            // When a single control handles the edit, the full dialog is not shown and wasOk comes
            // from that control.
            var (childPropertiesHandled, wasOk) = await TryChildPropertiesWormholeAsync(c, f, wormholePropertyType);
            if (!childPropertiesHandled)
            {
                // The OK button state is checked before showing the dialog, so it reflects the
                // values just loaded.
                f.Mediator.CheckOkButton();
                f.ShowDialog();
                wasOk = f.DialogResult == DialogResult.OK;
            }

            if (wasOk)
            {
                foreach (EntityPropertiesControl epc in f.AllPropertiesControls)
                {
                    epc.Write(c);
                }
                // The access list is written only on OK, after the content properties.
                f.WriteAccessControlList(c, provider);
            }
            return wasOk;
        }

        /// <summary>
        /// Runs the synchronous path with no wormhole step: read, show, then write back only if the
        /// result is DialogResult.OK.
        /// </summary>
        private static bool EditEntityCore(Content c, string formCaption, IDataProviderHelper provider, EntityPropertiesForm f, ScheduledContent sc)
        {
            f.Text = formCaption;
            f.Content = c;
            if (sc != null)
            {
                f.ScheduledContent = sc;
                var scheduledRegion = sc.FindParentRegion();
                f.TemplateRegion = scheduledRegion?.Region;
            }
            foreach (EntityPropertiesControl epc in f.AllPropertiesControls)
            {
                epc.Read(c, provider);
            }
            f.SetContentNameFromFileName();

            f.Mediator.CheckOkButton();
            f.ShowDialog();
            var wasOk = f.DialogResult == DialogResult.OK;
            if (wasOk)
            {
                foreach (EntityPropertiesControl epc in f.AllPropertiesControls)
                {
                    epc.Write(c);
                }
                f.WriteAccessControlList(c, provider);
            }
            return wasOk;
        }

        /// <summary>
        /// No scheduled content is passed. The using declaration disposes the form when the method
        /// returns.
        /// </summary>
        public static bool EditEntity(Content c, AccessControlList acl, string formCaption, IDataProviderHelper provider, IEnumerable<System.Guid> visibleContentIds)
        {
            using EntityPropertiesForm f = New(c, provider, acl, visibleContentIds, null);
            return EditEntityCore(c, formCaption, provider, f, null);
        }

        /// <summary>
        /// The form is disposed in finally, only after the awaited edit finishes, and also if it
        /// throws.
        /// </summary>
        public static async Task<bool> EditEntity(Content c, AccessControlList acl, string formCaption, IDataProviderHelper provider, IEnumerable<System.Guid> visibleContentIds, ScheduledContent sc, WormholePropertyType wormholePropertyType)
        {
            EntityPropertiesForm f = New(c, provider, acl, visibleContentIds, sc);
            try
            { 
                return await EditEntityAsync(c, formCaption, provider, f, sc, wormholePropertyType);
            }
            finally
            {
                f?.Dispose();
            }
        }

        /// <summary>
        /// Maps a content type and wormhole property kind to a property control type. The
        /// ContentFeedContent check comes before EventListContent, so a feed yields null even
        /// though it is an event list. For example, MapContent with Layout gives null, while
        /// MapContent with Wayfinding gives MapPropertiesControl.
        /// </summary>
        public static Type ContentPropertyWormhole(Content c, WormholePropertyType propertyType)
        {
            Type contentPropertyType = null;
            switch (propertyType)
            {
                case (WormholePropertyType.Layout):
                    if (c is ControlPanelContent)
                    {
                        contentPropertyType = typeof(ControlPanelLayoutPropertiesControl);
                    }
                    else if (c is ContentFeedContent)
                    {
                        // ContentFeedContent disallows layout properties
                    }
                    else if (c is EventListContent)
                    {
                        contentPropertyType = typeof(EventListLayoutPropertiesControl);
                    }
                    else if (c is ChartContent)
                    {
                        contentPropertyType = typeof(ChartPropertiesControl);
                    }
                    else if (c is YahooWeatherContent)
                    {
                        contentPropertyType = typeof(WeatherPropertiesControl);
                    }
                    else if (c is ClockContent)
                    {
                        contentPropertyType = typeof(ClockLayoutPropertiesControl);
                    }
                    break;

                case (WormholePropertyType.Wayfinding):
                    if (c is MapContent)
                    {
                        contentPropertyType = typeof(MapPropertiesControl);
                    }
                    break;


                default:
                    contentPropertyType = null;
                    break;
            }
            return contentPropertyType;
        }

        /// <summary>
        /// Finds the form's control of the mapped type. The synchronous interface is tried before
        /// the async one. It returns (false, false) when there is no mapping, the control is
        /// missing, or the control implements neither interface; the caller then shows the full
        /// dialog.
        /// </summary>
        private static async Task<(bool childPropertiesHandled, bool wasOk)> TryChildPropertiesWormholeAsync(Content c, EntityPropertiesForm f, WormholePropertyType wormholePropertyType)
        {
            var contentType = ContentPropertyWormhole(c, wormholePropertyType);
            if (contentType != null)
            {
                var wormholable = f.FindPropertiesControl(contentType) as IWormholable;
                if (wormholable != null)
                {
                    var wasOk = wormholable.EditProperties(wormholePropertyType);
                    return (true, wasOk);
                }
                var wormholableAsync = f.FindPropertiesControl(contentType) as IWormholableAsync;
                if (wormholableAsync != null)
                {
                    var wasOk = await wormholableAsync.EditPropertiesAsync(wormholePropertyType);
                    return (true, wasOk);
                }
            }
            return (false, false);
        }

        /// <summary>
        /// Nothing is written back. The form is built without scheduled content and disposed after
        /// the dialog closes.
        /// </summary>
        public static void ViewEntity(Content c, AccessControlList acl, string formCaption, IDataProviderHelper provider, IEnumerable<System.Guid> visibleContentIds)
        {
            using (EntityPropertiesForm f = New(c, provider, acl, visibleContentIds, null))
            {
                ViewEntity(c, formCaption, provider, f);
            }
        }

        private static void ViewEntity(Content c, string formCaption, IDataProviderHelper provider, EntityPropertiesForm f)
        {
            f.Text = formCaption;
            f.Content = c;
            // Each control reads first and is then made read-only. The OK button is hidden, so
            // only cancel or close remains.
            foreach (EntityPropertiesControl epc in f.AllPropertiesControls)
            {
                epc.Read(c, provider);
                epc.IsReadOnly = true;
            }
            f.SetContentNameFromFileName();

            f.OkButton.Visible = false;
            f.ShowDialog();
        }

        public static bool MakeDefaultForm(Content c, AccessControlList acl, string formCaption, IDataProviderHelper provider, IEnumerable<System.Guid> visibleContentIds)
        {
            using (EntityPropertiesForm f = New(c, provider, acl, visibleContentIds, null))
            {
                return MakeDefaultForm(c, formCaption, provider, f);
            }
        }

        /// <summary>
        /// The security tab is hidden even when an access list is passed, and no access list is
        /// written. Unlike editing, there is no name-from-file step and no OK-button check.
        /// </summary>
        private static bool MakeDefaultForm(Content c, string formCaption, IDataProviderHelper provider, EntityPropertiesForm f)
        {
            bool result = false;
            f.SecurityTabPageVisible = false;
            f.Text = formCaption;
            f.Content = c;
            foreach (EntityPropertiesControl epc in f.AllPropertiesControls)
            {
                // Default-content mode is set before Read, so controls read with that flag already
                // applied.
                SetIsDefaultContentRecursive(epc);
                epc.Read(c, provider);
            }
            if (f.ShowDialog() == DialogResult.OK)
            {
                foreach (EntityPropertiesControl epc in f.AllPropertiesControls)
                {
                    epc.Write(c);
                }
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Recursion descends only through children that are EntityPropertiesControl. A nested
        /// control inside a plain container control is not reached.
        /// </summary>
        private static void SetIsDefaultContentRecursive(EntityPropertiesControl epc)
        {
            epc.IsDefaultContent = true;
            foreach (Control childControl in epc.Controls)
            {
                EntityPropertiesControl childEpc = childControl as EntityPropertiesControl;
                if (childEpc != null)
                {
                    SetIsDefaultContentRecursive(childEpc);
                }
            }
        }

        /// <summary>
        /// True when the content is IUpdatable and either a stale-content provider other than
        /// ContentFeedContent, or, if not a stale provider, VirtualEarth or SlotTopper content. For
        /// example, a ContentFeedContent that is a stale provider gives false, so it gets the
        /// general update control.
        /// </summary>
        private static bool IsCustomUpdatable(Content c)
        {
            IUpdatable u = c as IUpdatable;
            IStaleContentProvider stale = u as IStaleContentProvider;
            return (u != null
                    && (stale != null
                        ? !(stale is ContentFeedContent)
                        : (u is VirtualEarthContent || u is SlotTopperContent))
                );
        }

        /// <summary>
        /// Follows the same rule as IsCustomUpdatable, except that among non-stale providers only
        /// SlotTopperContent counts as custom. Content that is not an IAlternateContentProvider
        /// gives false.
        /// </summary>
        private static bool IsCustomAlternateContentProvider(Content c)
        {
            IAlternateContentProvider u = c as IAlternateContentProvider;
            IStaleContentProvider stale = u as IStaleContentProvider;
            return (u != null
                    && (stale != null
                        ? !(stale is ContentFeedContent)
                        : u is SlotTopperContent)
                );
        }
    }
}

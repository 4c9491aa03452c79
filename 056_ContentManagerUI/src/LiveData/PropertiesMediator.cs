/*
 * Coordinates the controls of the live data properties dialog, reading the current URL, data
 * format and joined data sets from whichever properties controls the owner holds. When the owner
 * changes, it listens for data format changes so the URL field's empty rule and the OK button are
 * checked again. Registered layout and joined data set controls get handlers that run when their
 * dialogs open. These copy content settings from the owner and start a data fetch if the URL,
 * format and context are enough for one.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ContentManager.UI.ViewModels.LiveData;
using ContentManager.UI.PropertyControls;
using ContentManager.DataModel;
using ZalvaTro.Download.Context;

namespace ContentManager.UI.LiveData
{
    public class PropertiesMediator : EntityPropertiesMediator
    {
        public PropertiesMediator(IPlayerContext context)
            : base(context)
        {
        }

        protected override void OnOwnerChanged()
        {
            // Base handling runs first; the lookups below go through Owner.
            base.OnOwnerChanged();
            // A null result passes the cast and is checked below.
            DataFormatControl dataFormatOwner = (DataFormatControl) Owner.FindPropertiesControl(typeof (DataFormatControl));
            if(dataFormatOwner != null)
            {
                // From here on, each format change reruns CheckPathAndDataFormat.
                dataFormatOwner.SelectedDataFormatChanged += OnSelectedDataFormatChanged;
            }

            // Runs once now, so the current format is applied without waiting for a change.
            CheckPathAndDataFormat();

        }

        protected virtual void CheckPathAndDataFormat()
        {
            UrlBasedPropertiesControl urlOwner = (UrlBasedPropertiesControl) Owner.FindPropertiesControl(typeof(UrlBasedPropertiesControl));
            DataFormat format = DialogDataFormat;
            if(urlOwner != null && format != null)
            {
                // The URL may be left empty only when the selected format does not require one;
                // with no URL control or no format, the previous setting stays.
                urlOwner.CanBeEmpty = !format.RequiresUrl;
            }
            // Called in every case, including when no URL control or format was found.
            CheckOkButton();
        }

        void OnSelectedDataFormatChanged(object sender, EventArgs e)
        {
            CheckPathAndDataFormat();
        }

        protected internal override DynamicUrl DialogUrl
        {
            get
            {
                UrlBasedPropertiesControl pc = (UrlBasedPropertiesControl) Owner.FindPropertiesControl(typeof (UrlBasedPropertiesControl));
                // Null when the owner has no URL properties control.
                return pc?.DynamicUrl;
            }
        }

        protected internal virtual DataFormat DialogDataFormat
        {
            get
            {
                // Stays null unless a data format control is present.
                DataFormat format = null;
                DataFormatControl pc = (DataFormatControl)Owner.FindPropertiesControl(typeof(DataFormatControl));
                if (pc != null)
                {
                    format = pc.DataFormat;
                }
                return format;
            }
        }
         
        protected internal virtual IList<JoinedDataSet> DialogJoinedDataSets
        {
            get
            {
                // Starts as an empty list, so callers get an empty collection rather than null
                // when the joined data set control is absent.
                IList<JoinedDataSet> dataSets = new List<JoinedDataSet>();
                JoinedDataSetPropertiesControl pc = (JoinedDataSetPropertiesControl)Owner.FindPropertiesControl(typeof(JoinedDataSetPropertiesControl));
                if (pc != null)
                {
                    dataSets = pc.JoinedDataSets;
                }
                return dataSets;
            }
        }

        protected internal override void RegisterPropertiesControl(EntityPropertiesControl epc)
        {
            // Base registration runs first; then at most one handler is attached, chosen by the
            // first type in this chain that epc matches.
            base.RegisterPropertiesControl(epc);
            
            EventListLayoutPropertiesControl elplpc = epc as EventListLayoutPropertiesControl;
            if (elplpc != null)
            {
                // Event list, chart and content feed layout controls share one handler, which also
                // fetches preview data.
                elplpc.LayoutDialogShow +=
                    EventListLayoutPropertiesControl_LayoutDialogShow;
            }
            else
            {
                ChartPropertiesControl cplpc = epc as ChartPropertiesControl;
                if (cplpc != null)
                {
                    cplpc.LayoutDialogShow +=
                        EventListLayoutPropertiesControl_LayoutDialogShow;
                }
                else
                {
                    ContentFeedLayoutPropertiesControl cflpc = epc as ContentFeedLayoutPropertiesControl;
                    if (cflpc != null)
                    {
                        cflpc.LayoutDialogShow +=
                            EventListLayoutPropertiesControl_LayoutDialogShow;
                    }
                    else
                    {
                        ControlPanelLayoutPropertiesControl cplpc2 = epc as ControlPanelLayoutPropertiesControl;
                        if (cplpc2 != null)
                        {
                            // Control panel layouts get only the settings copy, with no data
                            // fetch.
                            cplpc2.LayoutDialogShow +=
                                ControlPanelLayoutPropertiesControl_LayoutDialogShow;
                        }
                        else
                        {
                            JoinedDataSetPropertiesControl jdspc = epc as JoinedDataSetPropertiesControl;
                            if (jdspc != null)
                            {
                                jdspc.JoinedDataSetDialogShow += 
                                    JoinedDataSetPropertiesControl_JoinedDataSetDialogShow;
                            }
                        }
                    }
                }
            }
        }

        void JoinedDataSetPropertiesControl_JoinedDataSetDialogShow(object sender, EntityPropertiesDialogEventArgs e)
        {
            // The cast assumes this event always carries a JoinedDataSetListDialog.
            JoinedDataSetListDialog dialog = (JoinedDataSetListDialog) e.Dialog;
            // Data is requested only when format, URL and context are enough; otherwise nothing is
            // requested.
            if (DialogHelper.HaveEnoughInfoToFetchData(DialogDataFormat, DialogUrl, Context))
            {
                dialog.RetrieveDataAsync(DialogUrl, DialogDataFormat);
            }
        }

        void EventListLayoutPropertiesControl_LayoutDialogShow(object sender, EntityPropertiesDialogEventArgs e)
        {
            // An event without a view model is left untouched.
            if (e.ViewModel != null)
            {
                // Settings are copied from the owner each time the dialog opens, so they match the
                // current content and its preview and schedule flags.
                e.ViewModel.Settings.ContentId = Owner.Content.UniqueId;
                e.ViewModel.Settings.PreviewContent = Owner.PreviewContent;
                e.ViewModel.Settings.ScheduledContent = Owner.ScheduledContent;
                // Each Dialog property reads its control again, so the fetch uses the values
                // current at the moment the dialog opens.
                if (DialogHelper.HaveEnoughInfoToFetchData(DialogDataFormat, DialogUrl, Context))
                {
                    e.ViewModel.RetrieveData(DialogUrl, DialogDataFormat, DialogJoinedDataSets);
                }
                else
                {
                    // Without enough information to fetch, preview is turned off instead.
                    e.ViewModel.SetPreviewEnabled(false);
                }
                

            }            
        }

        private void ControlPanelLayoutPropertiesControl_LayoutDialogShow(object sender, EntityPropertiesDialogEventArgs e)
        {
            if (e.ViewModel != null)
            {
                e.ViewModel.Settings.ContentId = Owner.Content.UniqueId;
                e.ViewModel.Settings.PreviewContent = Owner.PreviewContent;
                e.ViewModel.Settings.ScheduledContent = Owner.ScheduledContent;
            }
        }
    }
}

/*
 * Plays text content whose text is fetched asynchronously by a TextAssets object. A play request
 * creates the assets, starts their retrieval and waits. The first TextUpdated event then starts
 * playback, and later ones raise a Text property change. The unprocessed text is kept, so that a
 * change in runtime variables, language, cloud labels or resources reprocesses it, through
 * MarkupValue when the content is markup, and raises a change only if the result differs.
 */
#nullable enable
namespace Signage.Text
{
    using ContentManager.Util;
    using ZalvaTro.Download;
    using ZalvaTro.Wayfinding;
    using ContentManager.DataModel;
    using Signage.Assets;
    using Signage.Contents;
    using System;

    
    public class TextPlayer : TypedContentPlayer<TextContent>
    {
        public const string TextPropertyName = "Text";

        /// <summary>
        /// Separates the update that should start playback from later updates that only notify.
        /// </summary>
        private bool _isFirstUpdate = true;

        /// <summary>
        /// The text exactly as the assets delivered it, kept so it can be reprocessed whenever a
        /// language, variable, label or resource change calls for it.
        /// </summary>
        private string _rawText = string.Empty;

        private string _text = string.Empty;

        public TextPlayer(TextContent content, InitialState state) :
            base(content, state)
        {
        }

        private TextAssets? TypedAssets =>
            (TextAssets?)Assets;

        #region IPlayer Members

        public string Text
        {
            get { return _text; }
        }

        #endregion IPlayer Members

        #region ContentPlayer Members

        protected override PlayRequestResult HandlePlayRequested()
        {
            // Sized to the host region's desired size. Returning Wait defers playback until
            // HandleTextUpdated calls Start.
            var assets = new TextAssets(TypedContent, Context, HostRegionPlayer.RuntimeProperties.DesiredSize);
            SetAssets(assets);

            TypedAssets!.RetrieveAsync();

            return PlayRequestResult.Wait;
        }

        /// <summary>
        /// Removes the handler from the current assets. Together with the subscription in
        /// HandleAssetsChanged, this keeps the player listening only to the assets that were set
        /// most recently.
        /// </summary>
        protected override void HandleAssetsChanging()
        {
            if (TypedAssets is not null)
            {
                TypedAssets.TextUpdated -= TypedAssets_TextUpdated;
            }

            base.HandleAssetsChanging();
        }

        protected override void HandleAssetsChanged()
        {
            if (TypedAssets is not null)
            {
                TypedAssets.TextUpdated += TypedAssets_TextUpdated;
            }

            base.HandleAssetsChanged();
        }

        private void TypedAssets_TextUpdated(object? sender, EventArgs e)
        {
            // TextUpdated may be raised off the player's thread. BeginInvoke queues the handling
            // onto that thread without blocking the sender.
            if (InvokeRequired)
            {
                BeginInvoke(new Action(HandleTextUpdated));
            }
            else
            {
                HandleTextUpdated();
            }
        }

        private void HandleTextUpdated()
        {
            // A queued call can run after the player was disposed, so it returns without touching
            // the assets.
            if (IsDisposed)
            {
                return;
            }

            _rawText = TypedAssets!.Text;

            ProcessText();

            if (_isFirstUpdate)
            {
                _isFirstUpdate = false;
                // The first update starts playback instead of raising a Text change.
                Start();
            }
            else
            {
                InvokeTextPropertyChanged();
            }
        }

        protected override void HandleRuntimeVariableSet(ZalvaTro.Download.Context.VariableSetEventArgs e)
        {
            base.HandleRuntimeVariableSet(e);

            ProcessTextAndCheckChanged();
        }

        internal override void HandleLanguageChanged(string newLanguage)
        {
            base.HandleLanguageChanged(newLanguage);

            ProcessTextAndCheckChanged();
        }

        internal override void HandleCloudLabelsChanged()
        {
            base.HandleCloudLabelsChanged();

            ProcessTextAndCheckChanged();
        }


        internal override void HandleResourcesChanged()
        {
            base.HandleResourcesChanged();

            ProcessTextAndCheckChanged();
        }

        private void ProcessTextAndCheckChanged()
        {
            var oldText = _text;

            ProcessText();

            // Ordinal comparison, so any character difference, including a change of case, counts
            // as a change and raises the notification.
            if (!string.Equals(oldText, _text, StringComparison.Ordinal))
            {
                InvokeTextPropertyChanged();
            }
        }

        private void ProcessText()
        {
            _text = TypedContent.IsMarkup ? MarkupValue(_rawText) : _rawText;
        }

        protected void InvokeTextPropertyChanged()
        {
            InvokePropertyChanged(TextPropertyName);
        }
        #endregion ContentPlayer Members
    }
}

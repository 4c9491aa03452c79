/*
 * Plays HtmlAppContent as an HtmlPlayer, registered for that content type by the attribute; on a
 * play request it attaches HtmlAppPlayerAssets built from the content and context, then starts at
 * once.
 */
using ContentManager.DataModel;
using ZalvaTro.Download;
using Signage.Contents;

namespace Signage.Browser
{
    [ContentType(typeof(HtmlAppContent))]
    class HtmlAppPlayer : HtmlPlayer
    {
        /// <summary>
        /// Hides the base property and casts it to HtmlAppContent.
        /// </summary>
        public new HtmlAppContent TypedContent => (HtmlAppContent)base.TypedContent;

        public HtmlAppPlayer(HtmlAppContent content, InitialState state)
            : base(content, state)
        { }

        protected override PlayRequestResult HandlePlayRequested()
        {
            // Sets the assets before returning Start, so they are in place when playback begins.
            SetAssets(new Assets.HtmlAppPlayerAssets(TypedContent, Context));
            return PlayRequestResult.Start;
        }
    }
}

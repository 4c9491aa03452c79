/*
 * Binds FlashContent to the typed player base, passing content and initial state through
 * unchanged.
 */
using ContentManager.DataModel;
using ZalvaTro.Base;
using ZalvaTro.Download.LiveData;
using Signage.Assets;
using Signage.Contents;
namespace Signage.Flash
{
    public class FlashPlayer : TypedContentPlayer<FlashContent>
    {
        public FlashPlayer(FlashContent content, InitialState state) : base(content, state)
        {
        }
    }
}

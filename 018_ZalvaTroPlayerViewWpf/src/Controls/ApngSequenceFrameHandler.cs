/*
 * Adapts APNGHelper to the animated frame handler contract, exposing the helper's latest
 * composited bitmap and counting completed plays against MaxPlayCount. TryGetCurrentFrame records
 * which frame index was handed out, and AdvanceFrame compares it with the helper to detect the end
 * of a pass.
 */
using ZalvaTro.PlayerViewCommon;

using static Logging;

using System.Windows.Media;


namespace ZalvaTro.PlayerViewWpf.Controls;

internal class ApngSequenceFrameHandler : IAnimatedFrameHandler
{
    private APNGHelper _apngHelper;

    /// <summary>
    /// Index of the frame last handed out by TryGetCurrentFrame; it is reset to -1 after a play is
    /// counted, so the same last frame is not counted twice.
    /// </summary>
    private int _currentFrameIndex = -1;

    public ApngSequenceFrameHandler(APNGHelper helper)
    {
        this._apngHelper = helper;
        this.CurrPlayCount = 0;
    }

    public int FrameWidth => this._apngHelper?.Width ?? 0;

    public int FrameHeight => this._apngHelper?.Height ?? 0;

    public int MaxPlayCount { get; set; }

    public int CurrPlayCount { get; private set; }

    public bool IsComplete { get; private set; }

    public bool TryGetCurrentFrame(out ImageSource image)
    {
        if (this._apngHelper.CurrentRenderedFrame != null)
        {
            this._currentFrameIndex = this._apngHelper.CurrentFrameIndex;
            image = this._apngHelper.CurrentRenderedFrame;

            return true;
        }

        image = null;

        return false;
    }

    public bool AdvanceFrame()
    {
        if (this._apngHelper != null)
        {
            // The helper has moved past the frame last drawn, so nothing is counted until that new
            // frame is handed out.
            if (this._currentFrameIndex != this._apngHelper.CurrentFrameIndex)
            {
                return true;
            }

            if (this._currentFrameIndex == this._apngHelper.TotalFrames - 1)
            {
                this._currentFrameIndex = -1;
                this.CurrPlayCount++;
                // For example, with MaxPlayCount 2, IsComplete becomes true the second time the
                // last frame has been drawn and checked; a MaxPlayCount of 0 never completes here.
                if (this.MaxPlayCount > 0 && this.CurrPlayCount >= this.MaxPlayCount)
                {
                    this.IsComplete = true;
                }
                else if (this.CurrPlayCount < this.MaxPlayCount &&
                         this._apngHelper.PlayCount == this._apngHelper.PlayTotal)
                {
                    this._apngHelper.ResetPlays();
                }
            }
        }

        return false;
    }
}

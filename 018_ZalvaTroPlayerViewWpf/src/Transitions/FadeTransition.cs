/*
 * Cross-fades an outgoing element into an incoming one over the duration in the transition data,
 * driven by CompositionTarget.Rendering. Start sets the new element fully transparent and records
 * the UTC start time. Each rendered frame computes the fraction f of elapsed over duration,
 * setting the old element's opacity to 1 − f and the new one's to f. Once the duration is reached,
 * the new element's opacity value is cleared, the frame handler is removed and completion is
 * posted.
 */
using System;
using System.Windows;
using System.Windows.Media;
using ContentManager.DataModel;
using ContentManager.Util;

namespace ZalvaTro.PlayerViewWpf.Transitions
{
	public class FadeTransition : Transition
	{
		public FadeTransition(TransitionData data)
			: base(data)
		{
			_durationMs = data.Duration.TotalMilliseconds;
		}

		protected override string TransitionName { get { return TransitionMetadata.Fade.Name; } }

		#region Effect business logic.

		protected override void HandleStart()
		{
			if (NewElement != null)
				NewElement.Opacity = 0;

			_startTimeUtc = DateTime.UtcNow;
			CompositionTarget.Rendering += CompositionTarget_Rendering;
		}

		private void ClearOpacity()
		{
			if (NewElement != null)
				NewElement.ClearValue(UIElement.OpacityProperty);
		}

		private void CompositionTarget_Rendering(object sender, EventArgs e)
		{
			double elapsed = (DateTime.UtcNow - _startTimeUtc).TotalMilliseconds;

			// With a zero duration this branch runs on the first frame, so the fraction below
			// never divides by zero.
			if (elapsed >= _durationMs)
			{
				// ClearValue removes the locally set opacity instead of writing 1, so the new
				// element falls back to its normal opacity value; the old element keeps its last
				// set opacity.
				ClearOpacity();
				CompositionTarget.Rendering -= CompositionTarget_Rendering;
				_syncHelper.Post(RaiseCompleted);
				return;
			}

			// Example: a 500 ms fade at 125 ms elapsed gives 0.25, so the old element is drawn at
			// 0.75 opacity and the new one at 0.25.
			double fraction = elapsed / _durationMs;

			if (OldElement != null)
				OldElement.Opacity = 1.0 - fraction;

			if (NewElement != null)
				NewElement.Opacity = fraction;
		}

		private readonly double _durationMs;
		/// <summary>
		/// With CallDirectlyIfPossible off, RaiseCompleted is posted instead of being run inside
		/// the rendering callback.
		/// </summary>
		private readonly SynchronizationHelper _syncHelper = new() { CallDirectlyIfPossible = false };
		private DateTime _startTimeUtc;

		#endregion
	}
}

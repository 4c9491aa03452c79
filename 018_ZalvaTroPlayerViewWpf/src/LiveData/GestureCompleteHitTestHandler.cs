/*
 * Collects every visible label and band element that a hit test reports, in hit order. It always
 * returns Continue, so the whole hit test runs and all hits are gathered; hidden or collapsed
 * elements are skipped. HitLabels and HitBands expose the collected lists for reading after the
 * test.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

using Signage.LiveData;

using ZalvaTro.PlayerViewWpf.Controls;

namespace ZalvaTro.PlayerViewWpf.LiveData
{
	internal class GestureCompleteHitTestHandler : ILiveDataHitTestHandler
	{
		public IEnumerable<FrameworkElement> HitLabels => _hitLabels;

		public IEnumerable<FrameworkElement> HitBands => _hitBands;

		private readonly List<FrameworkElement> _hitLabels = new();
		private readonly List<FrameworkElement> _hitBands = new();

		public HitTestResultBehavior HandleLabelHit(LiveDataLabelController labelController)
		{
			var labelElement = labelController.Label;

			if(labelElement.Visibility == Visibility.Visible)
			{
				_hitLabels.Add(labelElement);
			}

			return HitTestResultBehavior.Continue;
		}

		public HitTestResultBehavior HandleBandHit(FrameworkElement element,
												   BandViewModel bandViewModel)
		{
			if(element.Visibility == Visibility.Visible)
			{
				_hitBands.Add(element);
			}

			return HitTestResultBehavior.Continue;
		}
	}
}

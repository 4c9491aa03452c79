/*
 * Hit-test callbacks for live data labels and bands, each telling WPF hit testing whether to
 * continue or stop.
 */
using System.Windows;
using System.Windows.Media;
using Signage.LiveData;

namespace ZalvaTro.PlayerViewWpf.LiveData
{
  internal interface ILiveDataHitTestHandler
  {
    HitTestResultBehavior HandleLabelHit( LiveDataLabelController labelController );
    HitTestResultBehavior HandleBandHit( FrameworkElement element, BandViewModel bandViewModel );
  }
}

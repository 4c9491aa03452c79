/*
 * TV tuner adapter that also exposes a WPF control to display and must be disposed.
 */
using System;
using System.Windows.Controls;
using ZalvaTro.PlayerViewTv;

namespace ZalvaTro.PlayerViewWpf.TV
{
  public interface IWpfTvTunerAdapter : ITvTunerAdapter, IDisposable
  {
    Control WpfControl { get; }
  }
}

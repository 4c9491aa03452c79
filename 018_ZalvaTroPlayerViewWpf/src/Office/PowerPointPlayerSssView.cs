/*
 * Shows the current slide image of a PowerPoint player. On start and on each current-image change,
 * it converts the player's GDI bitmap to a WPF bitmap and places it, scaled uniformly, in a new
 * container. The new container replaces the previous one, through a transition when the player
 * supplies one. Size changes are passed to the player as the slide size.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using ZalvaTro.Contracts.Base.Controls;
using ZalvaTro.PlayerViewCommon;
using ZalvaTro.UtilWpf;
using ContentManager.DataModel;
using ContentManager.Util;

using Signage.Contents;
using Signage.Office;

namespace ZalvaTro.PlayerViewWpf.Office
{
  public class PowerPointPlayerSssView : TypedContentPlayerView<PowerPointSssPlayer>
  {
    #region Construction / destruction

    public PowerPointPlayerSssView(PowerPointSssPlayer pp, RegionPlayerView regionView)
      : base(pp, regionView)
    {
      SizeChanged += PowerPointPlayerSssView_SizeChanged;
    }

    #endregion Construction / destruction

    #region Event handlers

    protected override Task HandlePlayerStarting(StartingEventArgs e)
    {
      HandleCurrentImageChanged();
      return Task.CompletedTask;
    }

    protected override Task HandlePlayerPropertyChanged(string propertyName)
    {
      if(IsDisposed)
      { return Task.CompletedTask; }

      switch(propertyName)
      {
        case PowerPointSssPlayer.CurrentImagePropertyName:
          HandleCurrentImageChanged();
          break;
      }

      return Task.CompletedTask;
    }

    void HandleCurrentImageChanged()
    {
      BitmapSource tempSource;
      // The GDI image is disposed as soon as the conversion returns, and only the converted source
      // is kept.
      using(var currImage = TypedPlayer.TakeCurrentImage())
      { tempSource = Presentation.GdiBitmapToWpf(currImage); }

      var oldContainer = _imageContainer;

      var imgCtrl = new Image()
      {
        HorizontalAlignment      = HorizontalAlignment.Stretch,
        VerticalAlignment        = VerticalAlignment.Stretch,
        Stretch                  = Stretch.Uniform,
        StretchDirection         = StretchDirection.Both,
        Source                   = tempSource,
      };
      RenderOptions.SetBitmapScalingMode(imgCtrl, BitmapScalingMode.HighQuality);

      // A fresh container is built for each image, so the old and new images can sit side by side
      // during a transition.
      _imageContainer = new PilePanel()
      {
        Background          = Brushes.Transparent,
        HorizontalAlignment = HorizontalAlignment.Center,
        VerticalAlignment   = VerticalAlignment.Center,
      };
      _imageContainer.Children.Add(imgCtrl);

      // The container exposes the same TemplateView and ContentView values as this view.
      _imageContainer.SetBinding(
          TemplatePlayerView.TemplateViewProperty,
          new Binding()
          {
            Source = this,
            Path   = new PropertyPath(TemplatePlayerView.TemplateViewProperty)
          });

      _imageContainer.SetBinding(
          ContentPlayerView.ContentViewProperty,
          new Binding()
          {
            Source = this,
            Path   = new PropertyPath(ContentPlayerView.ContentViewProperty)
          });

      Children.Add(_imageContainer);

      if(oldContainer != null)
      {
        var td = Player.ComputeInTransitionData(out bool usesPlayerRetainDuration);

        // Without transition data, or when no transition is performed, the old container is
        // removed at once; otherwise it is handed to the transition through the delegate.
        bool didTransition = td == null
          ? false
          : TryPerformTransition(td, _imageContainer, null, () => oldContainer, true);

        if(!didTransition)
        {
          // The Contains check skips removal when the old container is no longer a child.
          if(Children.Contains(oldContainer))
          { Children.Remove(oldContainer); }
        }
      }
    }

    void PowerPointPlayerSssView_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      // The new width and height become the player's slide size.
      TypedPlayer.SetSlideSize(e.NewSize.Width, e.NewSize.Height);
    }

    #endregion Event handlers

    #region Dispose

    protected override void Dispose(bool disposing)
    {
      if(IsDisposed)
      { return; }

      base.Dispose(disposing);
    }

    #endregion Dispose

    Panel _imageContainer;
  }
}

/*
 * Edits a point's appearance through a PointAppearanceViewModel taken from DataContext and shows a
 * live preview of it. A nested element draws a PointRenderer centred inside a border. Each time
 * one of the listed view-model properties changes, a new renderer is built from the view model and
 * handed to that element, which then redraws. Submit and colour-request messages from the view
 * model arrive through the shared messenger on the view model's MessengerId token. OnClosed
 * unregisters them and calls the view model's Cleanup.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using ContentManager.UI.Shared.Settings;
using ContentManager.UI.ViewModels.Wayfinding;
using CommunityToolkit.Mvvm.Messaging;
using System.ComponentModel;
using ZalvaTro.UtilWpf;
using ZalvaTro.PlayerViewWpf.Wayfinding;
using ContentManager.UI.ViewModels;
using System.Windows.Controls;
using System.Windows.Media;

namespace ContentManager.UI.Wpf.Wayfinding;

/// <summary>
/// Interaction logic for PointAppearanceDialog.xaml
/// </summary>
public partial class PointAppearanceDialog : Window
{
	/// <summary>
	/// Draws only the assigned renderer; with no renderer it leaves its area empty.
	/// </summary>
	private class PointAppearanceElement : FrameworkElement
	{
		private PointRenderer? _pointRenderer;

		public PointRenderer? PointRenderer
		{
			get => _pointRenderer;
			set
			{
				// Only a different renderer triggers a redraw. UpdatePointRenderer always builds a
				// new instance, so each update repaints.
				if( _pointRenderer != value )
				{
					_pointRenderer = value;
					InvalidateVisual();
				}
			}
		}

		protected override void OnRender( DrawingContext dc )
		{
			base.OnRender( dc );

			//Make sure that nothing renders out of bounds
			dc.PushClip( new RectangleGeometry( new System.Windows.Rect( 0, 0, ActualWidth, ActualHeight ) ) );

			if( PointRenderer is PointRenderer pointRenderer )
			{
				// Centres the point: a 40 by 30 element renders it at (20, 15).
				var point = new System.Windows.Point( ActualWidth / 2, ActualHeight / 2 );
				pointRenderer.Render( point, dc );
			}

			// Pops the clip pushed above so the drawing context's push/pop stack stays balanced.
			dc.Pop();
		}
	}

	private readonly PointAppearanceElement _pointAppearanceElement = new();

	private readonly IUserSettings _userSettings;

	/// <summary>
	/// Throws InvalidCastException if DataContext holds any other type.
	/// </summary>
	public PointAppearanceViewModel ViewModel { get => ( PointAppearanceViewModel )DataContext; }

	public Color PathColor
	{
		get { return ViewModel.PathColor; }
		set { ViewModel.PathColor = value; }
	}

	public PointAppearanceDialog( IUserSettings userSettings )
	{
		InitializeComponent();

		_userSettings = userSettings;

		//Insert a PointAppearanceElement instance into the visual tree to render the current point appearance.
		_pointAppearanceBorder.Child = _pointAppearanceElement;

		Messenger.Register<PointAppearanceDialog, PointAppearanceViewModel.SubmitMessage, Guid>( this, ViewModel.MessengerId, ( r, m ) => r.HandleSubmitMessage( m ) );
		Messenger.Register<PointAppearanceDialog, PointAppearanceViewModel.GetColorMessage, Guid>( this, ViewModel.MessengerId, ( r, m ) => r.HandleGetColorMessage( m ) );

		// The preview is drawn once here and again whenever one of the listed properties changes.
		ViewModel.PropertyChanged += ViewModel_PropertyChanged;
		UpdatePointRenderer();
	}

	protected override void OnClosed( EventArgs e )
	{
		Messenger.UnregisterAll( this );
		ViewModel.Cleanup();
		base.OnClosed( e );
	}

	private void HandleSubmitMessage( PointAppearanceViewModel.SubmitMessage msg )
	{
		DialogResult = true;
	}

	private void HandleGetColorMessage( PointAppearanceViewModel.GetColorMessage msg )
	{
		// If no Color comes back, msg is left untouched, so the view model sees DidSubmit as it
		// was before.
		var color = UiUtil.ShowColorDialog( this, msg.Value, _userSettings, title: "Point Color" );
		if( color is Color selectedColor )
		{
			msg.DidSubmit = true;
			msg.Value = selectedColor;
		}
	}

	public bool? ShowFromWinForms( System.Windows.Forms.Control control )
	{
		return this.ShowDialogFromWinForms(control);
	}

	private void ViewModel_PropertyChanged( object? sender, PropertyChangedEventArgs e )
	{
		// Any other property name is ignored, so changes that do not affect the preview cause no
		// rebuild.
		switch( e.PropertyName )
		{
			case nameof( PointAppearanceViewModel.ColorIsPathColor ):
			case nameof( PointAppearanceViewModel.Color ):
			case nameof( PointAppearanceViewModel.Shape ):
			case nameof( PointAppearanceViewModel.FrameColor ):
			case nameof( PointAppearanceViewModel.FrameThickness ):
			case nameof( PointAppearanceViewModel.PathColor ):
			case nameof( PointAppearanceViewModel.Size ):
			{
				UpdatePointRenderer();
				break;
			}
		}
	}

	private void UpdatePointRenderer()
	{
		_pointAppearanceElement.PointRenderer = new PointRenderer( ViewModel.ToPointAppearance(), ViewModel.PathColor );
	}

	private static CommunityToolkit.Mvvm.Messaging.StrongReferenceMessenger Messenger { get => CommunityToolkit.Mvvm.Messaging.StrongReferenceMessenger.Default; }
}

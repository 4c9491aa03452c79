/*
 * Measures how tall a label's text will be once laid out at the label's width. The label's text
 * and WPF formatting are copied onto one FormattedTextComponent, created on first use, which is
 * measured with unbounded height. The same component serves every call, so each measurement
 * overwrites the settings of the one before. Dispose releases the component; the finalizer path
 * leaves it alone. A WPF label factory is exposed for callers that need to create labels to
 * measure.
 */
using System;
using System.Windows;

using ZalvaTro.Download.Context;
using ZalvaTro.PlayerViewWpf.Controls;
using ZalvaTro.PlayerViewWpf.LiveData;
using Signage.LiveData;

namespace ZalvaTro.PlayerViewWpf.LiveData
{
	internal class WpfLiveDataMeasurer : ILiveDataMeasurer, IDisposable
	{
		public WpfLiveDataMeasurer(IPlayerContext context)
		{
			this.LabelFactory = new WpfLabelFactory(context);
		}

		//*********************************************************************
		//
		// Private Members
		//
		//*********************************************************************
		private TextComponent _textComponent;

		//*********************************************************************
		//
		// Private Properties
		//
		//*********************************************************************
		private TextComponent TextComponent
		{
			get
			{
				// Created lazily, so a measurer that never measures never allocates or disposes a
				// component.
				if (_textComponent == null)
					_textComponent = new FormattedTextComponent();
				return _textComponent;
			}
		}

		//*********************************************************************
		//
		// ILiveDataMeasurer Implementation
		//
		//*********************************************************************
		#region ILiveDataMeasurer Implementation

		public ILabelFactory LabelFactory { get; private set; }

		/// <summary>
		/// Get the height of a LabelViewModel if it's contained within a band (of the same width).
		/// </summary>
		public double TextHeight(LabelViewModel label)
		{
			UpdateTextComponent(label);

			var tc = this.TextComponent;
			// Infinite height lets the text wrap within the label width, and the desired height
			// then reports the total height that wrapping needs.
			tc.Measure(new Size(label.Width, Double.PositiveInfinity));
			return tc.DesiredSize.Height;
		}

		private void UpdateTextComponent(LabelViewModel label)
		{
			var tc = this.TextComponent;
			tc.Text = label.Text;

			// Formatting is copied only from a WPF text format; the text itself is always updated.
			var wpfTextFormat = label.TextFormat as WpfTextFormatViewModel;
			if (wpfTextFormat != null)
			{
				tc.FontFamily = wpfTextFormat.FontFamily;
				tc.Foreground = wpfTextFormat.Foreground;
				tc.TextAlignment = wpfTextFormat.TextAlignment;
				tc.VerticalAlignment = wpfTextFormat.VerticalAlignment;
				tc.FontSize = wpfTextFormat.FontSize;
				tc.FontStretch = wpfTextFormat.FontStretch;
				tc.FontStyle = wpfTextFormat.FontStyle;
				tc.FontWeight = wpfTextFormat.FontWeight;
				tc.TextDecorations = wpfTextFormat.TextDecorations;
				tc.SizeBehavior = wpfTextFormat.SizeBehavior;
				tc.Leading = wpfTextFormat.Leading;
			}
		}

		#endregion

		//*********************************************************************
		//
		// IDisposable Implementation
		//
		//*********************************************************************
		#region IDisposable Implementation

		~WpfLiveDataMeasurer()
		{
			this.Dispose(false);
		}

		public void Dispose()
		{
			this.Dispose(true);
			// Cleanup is already done, so the finalizer does not need to run.
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// The component is disposed only on the explicit Dispose path, since during
			// finalization other managed objects may already be finalized.
			if (disposing)
			{
				if (_textComponent != null)
					_textComponent.Dispose();
			}
		}

		#endregion
	}
}

/*
 * Adapts a WPF FrameworkElement to the live data IElement interface, exposing only its rendered
 * width and height. The element is required at construction and cannot be replaced afterwards.
 */
using System;
using System.Windows;
using ZalvaTro.PlayerViewWpf.LiveData;
using Signage.LiveData;

namespace ZalvaTro.PlayerViewWpf.LiveData
{
	internal class WpfPageContainer : IElement
	{
		//*********************************************************************
		//
		// Constructor
		//
		//*********************************************************************
		#region Constructor

		public WpfPageContainer(FrameworkElement element)
		{
			if (element == null)
				throw new ArgumentNullException("element");
			this.Element = element;
		}

		#endregion

		//*********************************************************************
		//
		// Public Properties
		//
		//*********************************************************************

		public FrameworkElement Element { get; private set; }

		//*********************************************************************
		//
		// IElement Implementation
		//
		//*********************************************************************
		#region IElement Implementation

		public double ActualWidth
		{
			// Rendered sizes come from the element's last layout pass and read 0 before it is
			// first arranged.
			get { return this.Element.ActualWidth; }
		}

		public double ActualHeight
		{
			get { return this.Element.ActualHeight; }
		}

		#endregion
	}
}

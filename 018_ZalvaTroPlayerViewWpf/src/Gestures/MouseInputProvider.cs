/*
 * Emulates gesture input with the mouse. The constructor hooks capture-loss, left-button-up, leave
 * and move handlers on the element and then captures the mouse. While the mouse is captured, each
 * move becomes a drag with screen coordinates passed to HandleInputDrag. A button-up releases
 * capture and completes the input, while any other loss of capture cancels it. The handlers are
 * removed on button-up, on capture loss and on dispose.
 */
using System.Windows;
using System.Windows.Input;
using ZalvaTro.Base;

namespace ZalvaTro.PlayerViewWpf.Gestures
{
	/// <summary>
	/// Input provider that emulates gesture behavior with the mouse.
	/// </summary>
	internal class MouseInputProvider : EmulatedInputProvider
	{
		public MouseInputProvider(UIElement element, Sample firstSample)
			: base(element, firstSample)
		{
			_element.LostMouseCapture += Element_LostMouseCapture;
			_element.MouseLeftButtonUp += Element_MouseLeftButtonUp;
			_element.MouseLeave += Element_MouseLeave;
			_element.MouseMove += Element_MouseMove;

			// Capture is taken only after the handlers are hooked, so a loss of capture at any
			// later point reaches the cancel handler.
			_element.CaptureMouse();
		}


        void Element_LostMouseCapture(object sender, MouseEventArgs e)
        {
			UnhookHandlers();

            // Capture was lost without passing through the button-up completion, so the handlers
            // are removed and the gesture is cancelled.
            OnInputCancel(e);

            e.Handled = true;
        }


        #region Callbacks


		ZalvaTro.Contracts.Gestures.InputDragEventArgs CreateInputDragEventArgs(MouseEventArgs e)
        {
            // Presentation source required for coordinate transformation
            if (PresentationSource.FromVisual(_element) == null)
            {
                return null;
            }

            Point elementPosition = e.GetPosition(_element);
			Point screenPosition = _element.PointToScreen(elementPosition);

            return new ZalvaTro.Contracts.Gestures.InputDragEventArgs(screenPosition.X, screenPosition.Y, e.Timestamp);
		}


        void Element_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!_element.IsMouseCaptured)
            {
                return;
            }

			// The handlers are removed before ReleaseMouseCapture, so the LostMouseCapture that
			// the release raises does not also cancel the gesture being completed.
			UnhookHandlers();

			if (CreateInputDragEventArgs(e) == null)
            {
                return;
            }

            _element.ReleaseMouseCapture();

            HandleInputComplete();

            e.Handled = true;
        }


        void Element_MouseLeave(object sender, MouseEventArgs e)
        {
			if (_element.IsMouseCaptured)
			{
				// Releasing capture raises LostMouseCapture, so leaving the element while captured
				// ends the gesture through the cancel path.
				_element.ReleaseMouseCapture();

				e.Handled = true;
			}
        }


        void Element_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_element.IsMouseCaptured)
            {
                return;
            }

            ZalvaTro.Contracts.Gestures.InputDragEventArgs inputArgs = CreateInputDragEventArgs(e);

			// Without a presentation source no drag is reported, but the event is still marked
			// handled.
			if (inputArgs != null)
			{
				HandleInputDrag(inputArgs);
			}

			e.Handled = true;
        }


		void UnhookHandlers()
		{
			_element.LostMouseCapture -= Element_LostMouseCapture;
			_element.MouseLeftButtonUp -= Element_MouseLeftButtonUp;
			_element.MouseLeave -= Element_MouseLeave;
			_element.MouseMove -= Element_MouseMove;
		}


		/// <summary>
		/// The handlers are removed before any capture is released, so disposing raises no cancel.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				UnhookHandlers();

				if (_element.IsMouseCaptured)
				{
					_element.ReleaseMouseCapture();
				}
			}

			base.Dispose(disposing);
		}


        #endregion
    }
}

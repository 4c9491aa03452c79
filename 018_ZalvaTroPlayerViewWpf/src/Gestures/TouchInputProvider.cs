/*
 * Emulates gesture input with touch, tracking the single touch device that started the gesture.
 * The constructor hooks capture-loss, touch-up, leave and move handlers and then captures that
 * device. Moves made while any touch is captured become screen-coordinate drags passed to
 * HandleInputDrag. Touch-up releases the device and completes the input, while any other loss of
 * capture cancels it.
 */
using System.Windows;
using System.Windows.Input;
using ZalvaTro.Base;

namespace ZalvaTro.PlayerViewWpf.Gestures
{
	/// <summary>
	/// Input provider that emulates gesture behavior with touch.
	/// </summary>
	internal class TouchInputProvider : EmulatedInputProvider
    {
        public TouchInputProvider(UIElement element, Sample firstSample, TouchEventArgs args)
			: base(element, firstSample)
        {
			_element.LostTouchCapture += Element_LostTouchCapture;
			_element.TouchUp += Element_TouchUp;
			_element.TouchLeave += Element_TouchLeave;
			_element.TouchMove += Element_TouchMove;

			// Only the touch device from the starting event is captured, but the handlers check
			// AreAnyTouchesCaptured rather than testing this device.
			_element.CaptureTouch(args.TouchDevice);
        }


        #region Callbacks


		ZalvaTro.Contracts.Gestures.InputDragEventArgs CreateInputDragEventArgs(TouchEventArgs e)
        {
			// Presentation source required for coordinate transformation
            if (PresentationSource.FromVisual(_element) == null)
            {
                return null;
            }

			Point elementPosition = e.GetTouchPoint(_element).Position;
			Point screenPosition = _element.PointToScreen(elementPosition);

			return new ZalvaTro.Contracts.Gestures.InputDragEventArgs(screenPosition.X, screenPosition.Y, e.Timestamp);
        }


		void Element_TouchUp(object sender, TouchEventArgs e)
        {
            // A touch-up that arrives while no touch is captured is ignored, and the handlers stay
            // hooked.
            if (!_element.AreAnyTouchesCaptured)
            {
                return;
            }

			// Unhooking first means the LostTouchCapture raised by ReleaseTouchCapture below does
			// not cancel the gesture that HandleInputComplete finishes.
			UnhookHandlers();

			if (CreateInputDragEventArgs(e) == null)
            {
                return;
            }

            _element.ReleaseTouchCapture(e.TouchDevice);

            HandleInputComplete();

            e.Handled = true;
        }


		void Element_TouchMove(object sender, TouchEventArgs e)
        {
            if (!_element.AreAnyTouchesCaptured)
            {
                return;
            }

			ZalvaTro.Contracts.Gestures.InputDragEventArgs inputArgs = CreateInputDragEventArgs(e);

			// Without a presentation source the move is skipped, but the event is still marked
			// handled.
			if (inputArgs != null)
			{
				HandleInputDrag(inputArgs);
            }

            e.Handled = true;
        }


		void Element_LostTouchCapture(object sender, TouchEventArgs e)
        {
			UnhookHandlers();

			// Capture was lost without a completing touch-up, so after unhooking, the gesture is
			// cancelled.
			OnInputCancel(e);

			e.Handled = true;
        }


		void Element_TouchLeave(object sender, TouchEventArgs e)
        {
            if (_element.AreAnyTouchesCaptured)
			{
				// Releasing the device's capture raises LostTouchCapture, so a touch leaving the
				// element cancels the gesture.
				_element.ReleaseTouchCapture(e.TouchDevice);

				e.Handled = true;
			}
        }


		void UnhookHandlers()
		{
			_element.LostTouchCapture -= Element_LostTouchCapture;
			_element.TouchUp -= Element_TouchUp;
			_element.TouchLeave -= Element_TouchLeave;
			_element.TouchMove -= Element_TouchMove;
		}


		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				UnhookHandlers();

				if (_element.AreAnyTouchesCaptured)
				{
					// All touch captures are released, not only the starting device, and this
					// happens after unhooking so disposing raises no cancel.
					_element.ReleaseAllTouchCaptures();
				}
			}

			base.Dispose(disposing);
		}


        #endregion
    }
}

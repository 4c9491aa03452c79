using System;
using System.Windows;
using ZalvaTro.Contracts.Gestures;
using Signage;

// ReSharper disable once CheckNamespace
namespace ZalvaTro.PlayerViewWpf.Gestures
{
    /// <summary>
    /// WPF class that processing mouse input when multi-input is not available.
    /// Multi-input is actually not used by this code and members of this class
    /// are not involved in multi-input processing.
    /// </summary>
    internal abstract class EmulatedInputProvider : BaseInputProvider
    {
        /// <summary>
        /// Drag distance is always measured from this first sample, not from the previous one.
        /// </summary>
        private readonly Sample _firstSample;
        private bool _metDragThreshold;
        /// <summary>
        /// The sampler keeps at most 50 samples for velocity estimation.
        /// </summary>
        private readonly Sampler _sampler = new Sampler(maxSamples: 50);

        #region Constructor
        public EmulatedInputProvider(UIElement element, Sample firstSample)
            : base(element)
        {
            _firstSample = firstSample;
            _sampler.AddSample(_firstSample);
        }
        #endregion

        #region Input Event Handling
        /// <summary>
        /// Raises the InputDrag event when the mouse is dragged. Fired until event handling
        /// is marked as complete.
        /// </summary>
        /// <param name="e">Arguments providing information about the input state.</param>
        protected void HandleInputDrag(InputDragEventArgs e)
        {
            _sampler.AddSample(e.X, e.Y, e.Timestamp);

            // Once met, the threshold stays met for the rest of the gesture. Drags smaller than it
            // never raise InputDrag.
            CheckMetDragThreshold(e);

            if (_metDragThreshold)
                OnInputDrag(e);
        }

        private double DragThresholdX => ControlMetrics.Instance.DragThresholdX;

        private double DragThresholdY => ControlMetrics.Instance.DragThresholdY;

        private void CheckMetDragThreshold(InputDragEventArgs e)
        {
            if (_metDragThreshold)
                return;

            Sample sample = _sampler.Last();
            double deltaX = Math.Abs(sample.X - _firstSample.X);
            double deltaY = Math.Abs(sample.Y - _firstSample.Y);

            // Either axis alone reaching its threshold counts as a drag.
            _metDragThreshold = deltaX >= DragThresholdX || deltaY >= DragThresholdY;
        }

        /// <summary>
        /// Raises the InputComplete event when the primary mouse button is released.
        /// </summary>
        protected void HandleInputComplete()
        {
            InputCompleteEventArgs completeArgs = new InputCompleteEventArgs();

            // Velocity needs at least two samples. A press with no drag completes without a linear
            // velocity.
            if (_sampler.Count >= 2)
            {
                // The sample time of the last point anchors the velocity window, not the current
                // clock.
                Vector velocity = _sampler.GetMaximumVelocity(100, 500, 100, 300, _sampler.Last().TimeStamp);
                completeArgs.SetLinearVelocity(velocity.X, velocity.Y);
            }

            OnInputComplete(completeArgs);
        }
        #endregion
    }
}

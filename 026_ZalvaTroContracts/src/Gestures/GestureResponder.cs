/*
 * Records an element registered for gestures, the gesture flags it accepts, and a response point
 * that starts at 0.5, 0.5 on both axes unless a caller sets it.
 */
namespace ZalvaTro.Contracts.Gestures
{
    public class GestureResponder
    {
        private readonly object _element;

        public object Element
        {
            get { return _element; }
        }
        public HitTestGestureTypes Gestures { get; set; }
        public double ResponsePointX { get; set; }
        public double ResponsePointY { get; set; }

        public GestureResponder(object element)
        {
            _element = element;
            ResponsePointX = 0.5;
            ResponsePointY = 0.5;
        }
    }
}

namespace ContentManager.UI.Wayfinding
{
    using ZalvaTro.Base;
    using ZalvaTro.Wayfinding;

    /// <summary>
    /// Generates a 2D sequence of device x/y positions and converts to the floor's coordinate system.
    /// </summary>
    internal class LocationImporterPositionGenerator
    {
        private readonly PositionGeneratorDimension _xDimension = new PositionGeneratorDimension();
        private readonly PositionGeneratorDimension _yDimension = new PositionGeneratorDimension();

        public CoordinateSystem CoordinateSystem { get; set; } = new CoordinateSystem();
        public LocationImporterPositionGenerator()
        {
        }

        /// <summary>
        /// Gets the current position in the sequence, converted into the floor's coordinate system.
        /// </summary>
        public PointD Current => DeviceToActual((int)_xDimension.Current, (int)_yDimension.Current);

        /// <summary>
        /// Grid positions are whole device pixels and are truncated before conversion.
        /// </summary>
        private PointD DeviceToActual(int x, int y)
        {
            var devicePoint = new PointI(x, y);
            return DeviceToActual(devicePoint);
        }

        private PointD DeviceToActual(PointI devicePoint)
        {
            return CoordinateSystem.DeviceToActual(devicePoint);
        }

        /// <summary>
        /// Inset of 10 pixels on each side with a 20-pixel step. A 100-wide image gives x = 10, 30,
        /// 50, 70, 90.
        /// </summary>
        public void ConfigureBoundaries(SizeI floorImageSize)
        {
            _xDimension.Minimum = 10.0;
            _xDimension.Maximum = floorImageSize.Width - 10.0;
            _yDimension.Minimum = 10.0;
            _yDimension.Maximum = floorImageSize.Height - 10.0;
            _xDimension.Interval = _yDimension.Interval = 20.0;
            // Resets so a new configuration starts again at the top-left.
            Reset();
        }

        /// <summary>
        /// Advances the position in the 2D sequence.
        /// </summary>
        public void Next()
        {
            _xDimension.Next();

            // Moves down one row only after x wraps back to its minimum.
            if (_xDimension.DidWrap)
                _yDimension.Next();
        }

        public void Reset()
        {
            _xDimension.Reset();
            _yDimension.Reset();
        }
    }
}

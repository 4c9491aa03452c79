/*
 * Builds a pair of WPF MultiBindings that turn a source object's actual X and Y location
 * properties into viewport X and Y positions. Each MultiBinding gives both actual coordinates, the
 * zoom-and-pan control's content offset for its own axis and the control's content scale to an
 * ActualToViewportConverter fixed to one coordinate component. An optional width or height binding
 * is added as a fifth value. The property names and size bindings are read only inside
 * CreateBindings, so set them before calling it.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using ZalvaTro.Wayfinding;

namespace ZalvaTro.PlayerViewWpf.Wayfinding
{
    internal class ActualToViewportBindingBuilder
    {
        private readonly CoordinateSystem _coordinateSystem;
        private readonly ZoomAndPan.ZoomAndPanControl _zoomAndPanControl;

        /// <summary>
        /// Any object works, because the bindings find its properties by the path names in
        /// ActualLocationXPropertyName and ActualLocationYPropertyName.
        /// </summary>
        private readonly object _actualLocationSource;
        public string ActualLocationXPropertyName { get; set; } = "LocationX";
        public string ActualLocationYPropertyName { get; set; } = "LocationY";

        /// <summary>
        /// Optional. When set, it becomes the fifth value of the X binding, and the converter
        /// subtracts half of it. For example, a width of 20 moves the position left by 10, which
        /// centres the element on the point.
        /// </summary>
        public Binding? ActualWidthBinding { get; set; }
        public Binding? ActualHeightBinding { get; set; }

        public ActualToViewportBindingBuilder(object actualLocationSource, CoordinateSystem coordinateSystem,
            ZoomAndPan.ZoomAndPanControl zoomAndPanControl)
        {
            if (actualLocationSource == null)
                throw new ArgumentNullException(nameof(actualLocationSource));

            if (coordinateSystem == null)
                throw new ArgumentNullException(nameof(coordinateSystem));

            if (zoomAndPanControl == null)
                throw new ArgumentNullException(nameof(zoomAndPanControl));

            _actualLocationSource = actualLocationSource;
            _coordinateSystem = coordinateSystem;
            _zoomAndPanControl = zoomAndPanControl;
        }

        /// <summary>
        /// Returns (X binding, Y binding). Both source bindings go into each MultiBinding because
        /// ActualToDevice takes both actual coordinates to produce either device component.
        /// </summary>
        public Tuple<MultiBinding, MultiBinding> CreateBindings()
        {
            var actualXBinding = new Binding
            {
                Source = _actualLocationSource,
                Path = new PropertyPath(ActualLocationXPropertyName)
            };

            var actualYBinding = new Binding
            {
                Source = _actualLocationSource,
                Path = new PropertyPath(ActualLocationYPropertyName)
            };

            var xBinding = CreateActualToViewportBinding(actualXBinding, actualYBinding, CoordinateComponent.X);
            // The size binding must be added after the four bindings from
            // CreateActualToViewportBinding, because the converter reads it at index 4.
            if (ActualWidthBinding != null) xBinding.Bindings.Add(ActualWidthBinding);

            var yBinding = CreateActualToViewportBinding(actualXBinding, actualYBinding, CoordinateComponent.Y);
            if (ActualHeightBinding != null) yBinding.Bindings.Add(ActualHeightBinding);

            return Tuple.Create(xBinding, yBinding);
        }

        /// <summary>
        /// The values are added in the order actual X, actual Y, axis offset, scale.
        /// ActualToViewportConverter.Convert reads them by these indexes, so reordering them breaks
        /// the conversion.
        /// </summary>
        private MultiBinding CreateActualToViewportBinding(Binding sourceXBinding, Binding sourceYBinding,
            CoordinateComponent whichCoord)
        {
            var multiBinding = new MultiBinding
            {
                Converter = new ActualToViewportConverter(_coordinateSystem, whichCoord)
            };
            multiBinding.Bindings.Add(sourceXBinding);
            multiBinding.Bindings.Add(sourceYBinding);
            multiBinding.Bindings.Add(new Binding
            {
                Source = _zoomAndPanControl,
                Path = ContentOffsetPropertyPath(whichCoord)
            });
            multiBinding.Bindings.Add(new Binding
            {
                Source = _zoomAndPanControl,
                Path = new PropertyPath(ZoomAndPan.ZoomAndPanControl.ContentScaleProperty)
            });
            return multiBinding;
        }

        /// <summary>
        /// Joins the names of the content offset transform property and the TranslateTransform X or
        /// Y property into a dotted path, so the binding reads one component of that transform.
        /// ContentToViewportBindingBuilder uses it as well.
        /// </summary>
        internal static PropertyPath ContentOffsetPropertyPath(CoordinateComponent whichCoord) =>
            new PropertyPath(
                $"{ZoomAndPan.ZoomAndPanControl.ContentOffsetTransformProperty}.{TranslateTransformComponentProperty(whichCoord)}");

        /// <summary>
        /// Any component other than X maps to the Y property.
        /// </summary>
        private static DependencyProperty TranslateTransformComponentProperty(CoordinateComponent whichCoord) =>
            whichCoord == CoordinateComponent.X
                ? TranslateTransform.XProperty
                : TranslateTransform.YProperty;
    }
}

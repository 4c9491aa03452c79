/*
 * Builds X and Y MultiBindings that map a source object's content coordinates to viewport
 * positions, using the zoom-and-pan control's per-axis content offset and its content scale. The
 * shared ContentToViewportConverter instance combines the values. Unlike
 * ActualToViewportBindingBuilder, no coordinate system is passed, and each axis binding carries
 * only its own source coordinate. The property names default to X and Y and are read when
 * CreateBindings runs.
 */
using System;
using System.Windows;
using System.Windows.Data;
using ZalvaTro.Wayfinding;

namespace ZalvaTro.PlayerViewWpf.Wayfinding
{
    internal class ContentToViewportBindingBuilder
    {
        private readonly ZoomAndPan.ZoomAndPanControl _zoomAndPanControl;

        private readonly object _contentLocationSource;
        public string ContentLocationXPropertyName { get; set; } = "X";
        public string ContentLocationYPropertyName { get; set; } = "Y";

        public ContentToViewportBindingBuilder(object contentLocationSource, ZoomAndPan.ZoomAndPanControl zoomAndPanControl)
        {
            if (contentLocationSource == null)
                throw new ArgumentNullException(nameof(contentLocationSource));

            if (zoomAndPanControl == null)
                throw new ArgumentNullException(nameof(zoomAndPanControl));

            _contentLocationSource = contentLocationSource;
            _zoomAndPanControl = zoomAndPanControl;
        }

        public Tuple<MultiBinding, MultiBinding> CreateBindings()
        {
            var contentXBinding = new Binding
            {
                Source = _contentLocationSource,
                Path = new PropertyPath(ContentLocationXPropertyName)
            };

            var contentYBinding = new Binding
            {
                Source = _contentLocationSource,
                Path = new PropertyPath(ContentLocationYPropertyName)
            };

            // Each axis gets a separate MultiBinding holding only that axis's source binding.
            var xBinding = CreateContentToViewportBinding(contentXBinding, CoordinateComponent.X);
            var yBinding = CreateContentToViewportBinding(contentYBinding, CoordinateComponent.Y);

            return Tuple.Create(xBinding, yBinding);
        }


        /// <summary>
        /// Adds the values in the order content coordinate, same-axis offset component, content
        /// scale. It reuses ActualToViewportBindingBuilder's offset path so both builders read the
        /// same transform component.
        /// </summary>
        private MultiBinding CreateContentToViewportBinding(Binding sourceBinding, CoordinateComponent whichCoord)
        {
            var multiBinding = new MultiBinding
            {
                Converter = ContentToViewportConverter.Instance
            };
            multiBinding.Bindings.Add(sourceBinding);
            multiBinding.Bindings.Add(new Binding
            {
                Source = _zoomAndPanControl,
                Path = ActualToViewportBindingBuilder.ContentOffsetPropertyPath(whichCoord)
            });
            multiBinding.Bindings.Add(new Binding
            {
                Source = _zoomAndPanControl,
                Path = new PropertyPath(ZoomAndPan.ZoomAndPanControl.ContentScaleProperty)
            });
            return multiBinding;
        }
    }
}

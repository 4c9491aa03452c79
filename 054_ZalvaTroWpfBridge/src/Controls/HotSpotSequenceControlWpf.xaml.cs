/*
 * Draws one hot-spot view model's shapes on a canvas as numbered, semi-transparent boxes, and lets
 * a left click add or remove shapes. The view model's Shapes collection drives everything: clicks
 * only change that collection, and its CollectionChanged event creates or deletes the matching
 * Border, which is kept in a dictionary keyed by shape. Each Border's position is bound to the
 * canvas's actual size through HotSpotPositionConverter. Its z-order, fill and outline follow the
 * view model's IsSelected and OverlappingHotSpot.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using ContentManager.DataModel;
using ZalvaTro.UtilWpf.Converters;
using ZalvaTro.UtilWpf.ViewModels;

namespace ZalvaTro.WpfBridge.Controls
{
    public class HotSpotSequenceControlWpf : Canvas
    {
        private readonly Brush _selectedShapeBackground;
        private readonly Brush _deselectedShapeBackground;
        private readonly HotSpotViewModel _viewModel;
        private readonly Dictionary<PlayerHotSpotShape, Border> _shapeControls = new Dictionary<PlayerHotSpotShape, Border>();
        /// <summary>
        /// Box size given to Borders when they are created; changing it later does not resize
        /// existing ones.
        /// </summary>
        private double _defaultHotSpotWidth = 50;
        private double _defaultHotSpotHeight = 50;

        public HotSpotSequenceControlWpf(HotSpotViewModel viewModel)
        {
            // Create the brushes for changing the hot spot shape's background color:

            var highlightColor = SystemColors.HighlightColor;

            // Alpha 128 of 255 makes the selected fill about half transparent, so content beneath
            // stays visible.
            highlightColor.A = 128;

            _selectedShapeBackground = new SolidColorBrush(highlightColor);
            // Frozen brushes cannot change, so one instance can be shared by every Border's
            // binding.
            _selectedShapeBackground.Freeze();

            // The unselected fill uses the inverse of the highlight colour at alpha 64, fainter
            // than the selected fill.
            var deselectedColor = ColorUtil.Inverse(highlightColor);

            deselectedColor.A = 64;
            _deselectedShapeBackground = new SolidColorBrush(deselectedColor);
            _deselectedShapeBackground.Freeze();

            // Populate the canvas with controls for all existing shapes:

            _viewModel = viewModel;
            // Later additions to and removals from the view model reach the canvas only through
            // this handler.
            _viewModel.Shapes.CollectionChanged += Shapes_CollectionChanged;

            foreach (var hotSpotShape in _viewModel.Shapes)
            {
                AddShape(hotSpotShape);
            }

            // A transparent background, rather than a null one, makes empty canvas areas
            // hit-testable, so clicks between shapes reach OnMouseLeftButtonDown.
            Background = Brushes.Transparent;
        }

        private void AddShape(PlayerHotSpotShape shape)
        {
            // The TextBlock child holds the shape's number, which UpdateShapeControlProperties
            // fills in.
            var shapeControl = new Border
            {
                BorderThickness = new Thickness(2),
                Width = _defaultHotSpotWidth,
                Height = _defaultHotSpotHeight,
                Child = new TextBlock
                {
                    FontFamily = SystemFonts.CaptionFontFamily,
                    FontSize = SystemFonts.CaptionFontSize,
                    FontStyle = SystemFonts.CaptionFontStyle,
                    FontWeight = SystemFonts.CaptionFontWeight,
                    Foreground = Brushes.White,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    TextAlignment = TextAlignment.Center,
                },
            };

            // ZIndex is 1 when the view model is selected and 0 otherwise. Every Border on this
            // canvas binds to the same view model, so they all share one value.
            shapeControl.SetBinding(ZIndexProperty,
                new Binding
                {
                    Source = _viewModel,
                    Path = new PropertyPath(nameof(HotSpotViewModel.IsSelected)),
                    Converter = new BoolToObjectConverter(trueValue: 1, falseValue: 0),
                });

            shapeControl.SetBinding(Border.BackgroundProperty,
                new Binding
                {
                    Source = _viewModel,
                    Path = new PropertyPath(nameof(HotSpotViewModel.IsSelected)),
                    Converter = new BoolToObjectConverter(trueValue: _selectedShapeBackground, falseValue: _deselectedShapeBackground),
                });

            // The outline depends on two view model values, so the MultiBinding passes IsSelected
            // and then OverlappingHotSpot, the order in which the converter reads them.
            var borderBrushBinding = new MultiBinding()
            {
                Converter = HotSpotShapeBorderBrushConverter.Instance,
            };

            borderBrushBinding.Bindings.Add(new Binding
            {
                Source = _viewModel,
                Path = new PropertyPath(nameof(HotSpotViewModel.IsSelected)),
            });

            borderBrushBinding.Bindings.Add(new Binding
            {
                Source = _viewModel,
                Path = new PropertyPath(nameof(HotSpotViewModel.OverlappingHotSpot)),
            });

            shapeControl.SetBinding(Border.BorderBrushProperty, borderBrushBinding);

            // Binding to the canvas's ActualWidth and ActualHeight recomputes Left and Top
            // whenever the canvas is resized, so the shape bounds follow the canvas size.
            var leftBinding = new MultiBinding()
            {
                Converter = new HotSpotPositionConverter(shape, HotSpotPositionConverter.Side.Left),
            };

            leftBinding.Bindings.Add(new Binding
            {
                Source = this,
                Path = new PropertyPath(ActualWidthProperty),
            });

            leftBinding.Bindings.Add(new Binding
            {
                Source = this,
                Path = new PropertyPath(ActualHeightProperty),
            });

            shapeControl.SetBinding(LeftProperty, leftBinding);

            var topBinding = new MultiBinding()
            {
                Converter = new HotSpotPositionConverter(shape, HotSpotPositionConverter.Side.Top),
            };

            topBinding.Bindings.Add(new Binding
            {
                Source = this,
                Path = new PropertyPath(ActualWidthProperty),
            });

            topBinding.Bindings.Add(new Binding
            {
                Source = this,
                Path = new PropertyPath(ActualHeightProperty),
            });

            shapeControl.SetBinding(TopProperty, topBinding);

            // Indexer assignment replaces any Border already stored under the same shape key.
            _shapeControls[shape] = shapeControl;

            Children.Add(shapeControl);

            UpdateShapeControlProperties();
        }

        private void RemoveShape(PlayerHotSpotShape shape)
        {
            if (_shapeControls.TryGetValue(shape, out var control))
            {
                Children.Remove(control);
                _shapeControls.Remove(shape);

                UpdateShapeControlProperties();
            }
        }

        private void UpdateShapeControlProperties()
        {
            // Numbers the Borders from 1 upward in the Shapes collection's order, skipping shapes
            // that have no Border. For shapes A, B and C, removing B relabels C from 3 to 2.
            var index = 1;

            foreach (var shape in _viewModel.Shapes)
            {
                if (_shapeControls.TryGetValue(shape, out var control))
                {
                    var textBlock = (TextBlock) control.Child;

                    textBlock.SetValue(TextBlock.TextProperty, index.ToString());

                    index++;
                }
            }
        }

        /// <summary>
        /// Only Add and Remove actions create or delete Borders.
        /// </summary>
        private void Shapes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (PlayerHotSpotShape shape in e.NewItems)
                    {
                        AddShape(shape);
                    }

                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (PlayerHotSpotShape shape in e.OldItems)
                    {
                        RemoveShape(shape);
                    }

                    break;
            }
        }

        public double DefaultHotSpotWidth
        {
            get => _defaultHotSpotWidth;

            // Negative sizes are stored as their magnitude, so setting -30 stores 30.
            set => _defaultHotSpotWidth = Math.Abs(value);
        }

        public double DefaultHotSpotHeight
        {
            get => _defaultHotSpotHeight;

            set => _defaultHotSpotHeight = Math.Abs(value);
        }

        public HotSpotViewModel ViewModel => _viewModel;

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            var mousePosition = e.GetPosition(this);

            // The click position, default box size and canvas size go to HotSpotUtil. When it
            // reports a new shape, that shape is added; otherwise the shape it returns is removed.
            // Either change then reaches the canvas through Shapes_CollectionChanged.
            var shape = HotSpotUtil.CreateOrFindShape(_viewModel.Shapes, mousePosition.X, mousePosition.Y, _defaultHotSpotWidth,
                _defaultHotSpotHeight, RenderSize.Width, RenderSize.Height, out var isCreated);

            if (isCreated)
            {
                _viewModel.Shapes.Add(shape);
            }

            else
            {
                _viewModel.Shapes.Remove(shape);
            }
        }
    }
}

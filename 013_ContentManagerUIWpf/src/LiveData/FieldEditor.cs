/*
 * Displays one bound field as wrapped text inside a framed border, and swaps in a text box for
 * in-place editing. The data context, which must be a FieldEditorViewModel, supplies the text
 * styling, frame and effect through bindings. ViewModel.IsEditingText is kept in step with the
 * control: local clicks and text box events go through BeginEdit/EndEdit, which write the flag,
 * and outside changes to the flag arrive through ViewModel_PropertyChanged. A right-click menu on
 * the whole control and a left-click menu on a small arrow image, shown while the pointer is over
 * the control, share the same opening and closing handlers.
 */
using ContentManager.UI.ViewModels.LiveData.Fields;
using ContentManager.UI.Wpf.Controls;
using ContentManager.UI.Wpf.Converters;
using ContentManager.UI.Wpf.LiveData.Converters;
using ZalvaTro.UtilWpf.ViewModels.Fonts;
using Infragistics.Controls.Menus;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace ContentManager.UI.Wpf.LiveData
{
    public class FieldEditor : MoveResizeContent
    {
        /// <summary>
        /// Holds the displayed text. The text block and the lazily created text box both bind to it
        /// two-way with this control as source, so text typed during editing is what the text block
        /// shows afterwards.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(FieldEditor));

        /// <summary>
        /// Converters without per-instance state are shared by every editor. Those needing the
        /// custom font list or a parameter are created per instance or per binding.
        /// </summary>
        private static readonly IValueConverter FontSizeConverter = new ContentManager.UI.Wpf.Converters.FontSizeConverter();
        private static readonly IValueConverter FontStretchConverter = new ZalvaTro.UtilWpf.Converters.FontStretchConverter();
        private static readonly IValueConverter FontStyleConverter = new ZalvaTro.UtilWpf.Converters.FontStyleConverter();
        private static readonly IValueConverter FontWeightConverter = new ZalvaTro.UtilWpf.Converters.FontWeightConverter();
        private static readonly IValueConverter ColorConverter = new GdiColorToBrushConverter();
        private static readonly IValueConverter VerticalAlignConverter = new ContentToVerticalAlignmentConverter();
        private static readonly IValueConverter EffectConverter = new EffectDataToEffectConverter();

        /// <summary>
        /// Built from the custom font list given to the constructor and shared by the font-family
        /// bindings of the text block and the text box.
        /// </summary>
        private readonly IValueConverter _fontFamilyConverter;
        private readonly Border _border;
        private readonly TextBlock _textBlock;
        private readonly FieldEditorContextMenu _menu;
        private readonly Image _menuImage;
        private readonly FieldEditorContextMenu _imageMenu;
        private FieldEditorTextBox _textBox;
        /// <summary>
        /// Kept so OnPropertyChanged can force these bindings to re-evaluate when inputs that the
        /// bindings don't track change.
        /// </summary>
        private readonly BindingExpressionBase _frameExpression;
        private readonly BindingExpressionBase _verticalAlignmentExpression;
        /// <summary>
        /// Armed by a first qualifying left click on the border so that the next click starts
        /// editing; ChangeEdit disarms it.
        /// </summary>
        private Boolean _allowEdit;
        /// <summary>
        /// True between OnEditStarted and OnEditEnded, that is, while the text box is the border's
        /// child.
        /// </summary>
        private Boolean _editStarted;
        /// <summary>
        /// Set only while ChangeEdit writes IsEditingText, so the PropertyChanged notification this
        /// causes is not treated as an outside request.
        /// </summary>
        private Boolean _ignoreEditChanged;

        public FieldEditor(List<FontFamilyExtended> customFonts)
        {
            // Needed so the Focus call made on selection in OnPropertyChanged can take keyboard
            // focus.
            Focusable = true;
            _fontFamilyConverter = new ContentManager.UI.Wpf.Converters.FontFamilyConverter(customFonts);

            // The negative margin cancels the 1-unit border thickness, so the frame line sits just
            // outside the text area and the text keeps its position whether or not a frame is
            // drawn.
            _border = new Border
            {
                Background = Brushes.Transparent,
                BorderBrush = Brushes.Transparent,
                BorderThickness = new Thickness(1),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Margin = new Thickness(-1),
                VerticalAlignment = VerticalAlignment.Stretch,
            };
            _border.MouseLeftButtonDown += Border_MouseLeftButtonDown;
            // Bindings without a Source resolve against the inherited data context, which is the
            // view model.
            _border.SetBinding(Border.CornerRadiusProperty, new Binding("Frame")
            {
                Converter = new FrameToCornerRadiusConverter(),
            });
            _border.SetBinding(Border.BorderBrushProperty, new Binding("Frame")
            {
                Converter = new FrameToBorderBrushConverter(),
            });
            // Done through SetBorderEffect because ShowTextBox sets Effect to a local null, which
            // replaces this binding, and HideTextBox must recreate it.
            SetBorderEffect();

            // The back brush depends on the background image, the frame and this control, which is
            // passed as the converter parameter. The control's own properties are not binding
            // sources, so OnPropertyChanged calls UpdateTarget on the stored expression when they
            // change.
            MultiBinding frameBinding = new MultiBinding
            {
                Converter = new FrameToBackBrushConverter(),
                ConverterParameter = this,
            };
            frameBinding.Bindings.Add(new Binding("BackgroundImage"));
            frameBinding.Bindings.Add(new Binding("Frame"));
            _frameExpression = _border.SetBinding(Border.BackgroundProperty, frameBinding);

            _textBlock = new TextBlock
            {
                Background = Brushes.Transparent,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                TextAlignment = TextAlignment.Left,
                TextWrapping = TextWrapping.Wrap,
                VerticalAlignment = VerticalAlignment.Center,
            };
            _textBlock.SetBinding(TextBlock.TextProperty, new Binding(TextProperty.Name)
            {
                Source = this,
                Mode = BindingMode.TwoWay,
            });
            _textBlock.SetBinding(FontFamilyProperty, new Binding("FontFamilyName")
            {
                Converter = _fontFamilyConverter,
            });
            // The text block is passed to the size converter here; the text box's font size
            // binding passes no parameter.
            _textBlock.SetBinding(FontSizeProperty, new Binding("FontSizeInPoints")
            {
                Converter = FontSizeConverter,
                ConverterParameter = _textBlock,
            });
            _textBlock.SetBinding(FontStretchProperty, new Binding("FontStretch")
            {
                Converter = FontStretchConverter,
            });
            _textBlock.SetBinding(FontStyleProperty, new Binding("FontStyle")
            {
                Converter = FontStyleConverter,
            });
            _textBlock.SetBinding(FontWeightProperty, new Binding("FontWeight")
            {
                Converter = FontWeightConverter,
            });
            _textBlock.SetBinding(TextBlock.TextDecorationsProperty, new Binding("FontDecorations")
            {
                Converter = new TextDecorationsConverter(),
            });
            _textBlock.SetBinding(ForegroundProperty, new Binding("ForeColor")
            {
                Converter = ColorConverter,
            });
            _textBlock.SetBinding(TextBlock.TextAlignmentProperty, new Binding("TextAlign")
            {
                Converter = new ContentToTextAlignmentConverter(),
            });
            // The text block is passed to the converter, and OnPropertyChanged re-runs this
            // binding whenever the rendered size changes.
            _verticalAlignmentExpression = _textBlock.SetBinding(VerticalAlignmentProperty, new Binding("TextAlign")
            {
                Converter = VerticalAlignConverter,
                ConverterParameter = _textBlock,
            });
            _border.Child = _textBlock;

            // A 16x16 arrow in the top-right corner, hidden until the pointer enters; a left click
            // on it opens _imageMenu.
            _menuImage = new Image
            {
                Height = 16,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Top,
                Visibility = Visibility.Hidden,
                Width = 16,
            };
            _menuImage.SetBinding(Image.SourceProperty, new Binding
            {
                Source = "RightArrow",
                Converter = new ImageResourceConverter(),
            });

            // RelativePoint placement uses the offsets that Menu_Opening sets from the pointer
            // position relative to PlacementTarget.
            _imageMenu = new FieldEditorContextMenu
            {
                Placement = PlacementMode.RelativePoint,
                PlacementTarget = _menuImage,
            };
            _imageMenu.Opening += Menu_Opening;
            _imageMenu.Closed += Menu_Closed;

            ContextMenuManager mgrImage = new ContextMenuManager
            {
                ContextMenu = _imageMenu,
                OpenMode = OpenMode.LeftClick,
            };
            Infragistics.Controls.Menus.ContextMenuService.SetManager(_menuImage, mgrImage);

            // The grid overlays the arrow image on the bordered text, so clicks on the arrow don't
            // reach the border's edit handler.
            Grid grid = new Grid();
            grid.Children.Add(_border);
            grid.Children.Add(_menuImage);
            base.Content = grid;

            _menu = new FieldEditorContextMenu
            {
                Placement = PlacementMode.RelativePoint,
                PlacementTarget = this,
            };
            _menu.Opening += Menu_Opening;
            _menu.Closed += Menu_Closed;

            ContextMenuManager mgr = new ContextMenuManager
            {
                ContextMenu = _menu,
                OpenMode = OpenMode.RightClick,
            };
            Infragistics.Controls.Menus.ContextMenuService.SetManager(this, mgr);
        }

        public FieldEditorViewModel ViewModel { get; private set; }

        public String Text
        {
            // Returns null when the stored value is not a string.
            get { return GetValue(TextProperty) as String; }
            set { SetValue(TextProperty, value); }
        }

        public event EventHandler EditStarted;
        private void OnEditStarted(EventArgs e)
        {
            // The flag is set before subscribers run, so a handler already sees the editor as
            // editing.
            _editStarted = true;
            EditStarted?.Invoke(this, e);
        }

        public event EventHandler EditEnded;
        private void OnEditEnded(EventArgs e)
        {
            _editStarted = false;
            EditEnded?.Invoke(this, e);
        }

        /// <summary>
        /// Detaches every handler this control attached to its view model, text box, border and
        /// menus. Until this runs, the view model keeps a reference to the editor through
        /// PropertyChanged.
        /// </summary>
        public void Cleanup()
        {
            if (ViewModel != null)
            {
                ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }

            if (_textBox != null)
            {
                _textBox.IsVisibleChanged -= TextBox_IsVisibleChanged;
                _textBox.ChangeRequested -= TextBox_ChangeRequested;
                _textBox.EditCommit -= TextBox_EditCommit;
            }

            _border.MouseLeftButtonDown -= Border_MouseLeftButtonDown;
            _imageMenu.Opening -= Menu_Opening;
            _imageMenu.Closed -= Menu_Closed;
            _menu.Opening -= Menu_Opening;
            _menu.Closed -= Menu_Closed;
        }

        #region Visual State Management

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property == IsSelectedProperty)
            {
                if (IsSelected)
                {
                    // Selecting the editor gives it keyboard focus.
                    Focus();
                }
            }
            else if (e.Property == BackgroundContentControl.DefaultBackgroundColorProperty || e.Property == BackgroundContentControl.DefaultBackgroundImageProperty || e.Property == ViewboxProperty)
            {
                // These properties reach the back brush converter only through the control passed
                // as its parameter, so the multi-binding must be re-run by hand.
                _frameExpression.UpdateTarget();
            }
            else if (e.Property == ActualHeightProperty || e.Property == ActualWidthProperty)
            {
                _verticalAlignmentExpression.UpdateTarget();
            }
            else if (e.Property == DataContextProperty)
            {
                // Moves the PropertyChanged subscription from the old view model to the new one. A
                // data context that is neither null nor a FieldEditorViewModel makes the cast
                // throw.
                if (ViewModel != null)
                {
                    ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
                }
                ViewModel = (FieldEditorViewModel)e.NewValue;
                if (ViewModel != null)
                {
                    ViewModel.PropertyChanged += ViewModel_PropertyChanged;
                }
                // The menus are not added to this control's element tree, so they would not
                // inherit the view model and are given it explicitly.
                _menu.DataContext = ViewModel;
                _imageMenu.DataContext = ViewModel;
            }
        }

        /// <summary>
        /// Creates the text box on the first edit and reuses it afterwards, so a view model must be
        /// set. AcceptsReturn, CanChangeFieldType and Retriever are read from the view model only
        /// once, at creation.
        /// </summary>
        private void EnsureTextBox()
        {
            if (_textBox == null)
            {
                _textBox = new FieldEditorTextBox
                {
                    AcceptsReturn = ViewModel.CanChangeExpression,
                    BorderThickness = new Thickness(0),
                    CanChangeFieldType = ViewModel.CanChangeFieldType,
                    HorizontalContentAlignment = HorizontalAlignment.Left,
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    Retriever = ViewModel,
                    VerticalContentAlignment = VerticalAlignment.Center,
                };
                _textBox.SetBinding(System.Windows.Controls.TextBox.TextProperty, new Binding(TextProperty.Name)
                {
                    Source = this,
                    Mode = BindingMode.TwoWay,
                });
                // The background is derived from the inverse of the text colour.
                _textBox.SetBinding(BackgroundProperty, new Binding("ForeColor")
                {
                    Converter = new GdiColorToInverseBrushConverter(),
                });
                _textBox.SetBinding(FontFamilyProperty, new Binding("FontFamilyName")
                {
                    Converter = _fontFamilyConverter,
                });
                _textBox.SetBinding(FontSizeProperty, new Binding("FontSizeInPoints")
                {
                    Converter = FontSizeConverter,
                });
                _textBox.SetBinding(FontStretchProperty, new Binding("FontStretch")
                {
                    Converter = FontStretchConverter,
                });
                _textBox.SetBinding(FontStyleProperty, new Binding("FontStyle")
                {
                    Converter = FontStyleConverter,
                });
                _textBox.SetBinding(FontWeightProperty, new Binding("FontWeight")
                {
                    Converter = FontWeightConverter,
                });
                _textBox.SetBinding(ForegroundProperty, new Binding("ForeColor")
                {
                    Converter = ColorConverter,
                });
                _textBox.SetBinding(HorizontalContentAlignmentProperty, new Binding("TextAlign")
                {
                    Converter = new ContentToHorizontalAlignmentConverter(),
                });
                _textBox.SetBinding(VerticalContentAlignmentProperty, new Binding("TextAlign")
                {
                    Converter = VerticalAlignConverter,
                });
                // IsVisibleChanged is not hooked here; BeginEdit hooks it for each edit that needs
                // deferred focus.
                _textBox.ChangeRequested += TextBox_ChangeRequested;
                _textBox.EditCommit += TextBox_EditCommit;
            }
        }

        private void TextBox_IsVisibleChanged(Object sender, DependencyPropertyChangedEventArgs e)
        {
            // Focus takes effect only once the text box is visible. For edits started from the
            // view model, focus is set again on the first change to visible, and the handler then
            // removes itself.
            if ((Boolean)e.NewValue)
            {
                _textBox.IsVisibleChanged -= TextBox_IsVisibleChanged;
                _textBox.Focus();
            }
        }

        private void TextBox_ChangeRequested(Object sender, ContentManager.Util.FieldEventArgs<FieldItemType> e)
        {
            // Leaves edit mode before asking the view model to change the field type.
            EndEdit();
            ViewModel.ChangeType(e.Value);
        }

        private void TextBox_EditCommit(Object sender, EventArgs e)
        {
            EndEdit();
        }

        private void Menu_Opening(Object sender, OpeningEventArgs e)
        {
            // No menu opens while the text is being edited.
            if (ViewModel.IsEditingText)
            {
                e.Cancel = true;
            }
            else
            {
                FieldEditorContextMenu menu = (FieldEditorContextMenu)sender;
                // Places the menu at the pointer, measured from its own placement target, which is
                // the arrow image or the whole editor.
                Point position = Mouse.GetPosition(menu.PlacementTarget);
                menu.HorizontalOffset = position.X;
                menu.VerticalOffset = position.Y;
            }
        }

        private void Menu_Closed(Object sender, EventArgs e)
        {
            // Hides the arrow after either menu closes; OnMouseLeave kept it visible while a menu
            // was open.
            _menuImage.Visibility = Visibility.Hidden;
        }

        private void Border_MouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
        {
            // Two-click start: the first qualifying click only arms _allowEdit, and the next one
            // begins editing and is marked handled. Every ChangeEdit call disarms it, so after an
            // edit ends, two new clicks are needed again.
            if (ViewModel.CanEditText && !ViewModel.IsEditingText)
            {
                if (_allowEdit)
                {
                    BeginEdit(false);
                    e.Handled = true;
                }
                else
                {
                    _allowEdit = true;
                }
            }
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            // The arrow is not shown again until the pointer enters the control once more.
            _menuImage.Visibility = Visibility.Visible;
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            // The arrow stays visible while a menu is open; Menu_Closed hides it later.
            if (!_imageMenu.IsOpen && !_menu.IsOpen)
            {
                _menuImage.Visibility = Visibility.Hidden;
            }
            base.OnMouseLeave(e);
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            // Handled becomes true only while a text box inside a PropertyPanel has focus in this
            // focus scope; in every other case it is set to false. The base handler then runs with
            // that value.
            e.Handled = FocusManager.GetFocusedElement(FocusManager.GetFocusScope(this)) is System.Windows.Controls.Primitives.TextBoxBase textBox && ZalvaTro.UtilWpf.Presentation.FindAncestorOrSelf<PropertyPanel.PropertyPanel>(textBox) != null;
            base.OnPreviewMouseDown(e);
        }

        #endregion
        #region View Model Synchronization

        private void ViewModel_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            // Only changes made outside ChangeEdit are acted on here.
            if (!_ignoreEditChanged && e.PropertyName.Equals("IsEditingText"))
            {
                if (ViewModel.IsEditingText)
                {
                    // Started from the view model, so focus is also set when the text box becomes
                    // visible.
                    BeginEdit(true);
                }
                else if (_editStarted)
                {
                    // When the text box is already showing, the edit is ended through the text
                    // box's own EndEdit rather than by hiding it here.
                    _textBox.EndEdit();
                }
                else
                {
                    EndEdit();
                }
            }
            else if (e.PropertyName.Equals("IsSelected"))
            {
                // A change of the view model's IsSelected always ends editing.
                EndEdit();
            }
        }

        #endregion
        #region Edit Controllers

        private void BeginEdit(Boolean visibleFocus)
        {
            // The view model flag is written first with notifications ignored, so this does not
            // loop back through ViewModel_PropertyChanged.
            ChangeEdit(true);
            _menuImage.Visibility = Visibility.Hidden;
            EnsureTextBox();

            if (visibleFocus)
            {
                _textBox.IsVisibleChanged += TextBox_IsVisibleChanged;
            }
            ShowTextBox();
        }

        private void EndEdit()
        {
            ChangeEdit(false);
            HideTextBox();
        }

        private void ChangeEdit(Boolean isEditing)
        {
            // Also disarms the two-click start in Border_MouseLeftButtonDown.
            _allowEdit = false;
            _ignoreEditChanged = true;
            ViewModel.IsEditingText = isEditing;
            _ignoreEditChanged = false;
        }

        #endregion
        #region Display Controllers

        private void SetBorderEffect()
        {
            _border.SetBinding(EffectProperty, new Binding("EffectData")
            {
                Converter = EffectConverter,
            });
        }

        private void ShowTextBox()
        {
            // Closes the right-click menu and clears the border effect with a local value, which
            // replaces its binding until HideTextBox restores it.
            _menu.IsOpen = false;
            _border.Effect = null;
            OnEditStarted(EventArgs.Empty);
            _border.Child = _textBox;
            _textBox.Focus();
        }

        private void HideTextBox()
        {
            // The pointer may already be over the control, so no MouseEnter would show the arrow
            // again.
            if (IsMouseOver)
            {
                _menuImage.Visibility = Visibility.Visible;
            }

            // Guards repeated calls. For example, after a commit has ended the edit, a later
            // IsSelected change calls EndEdit again, but EditEnded is not raised a second time.
            if (_editStarted)
            {
                OnEditEnded(EventArgs.Empty);
                SetBorderEffect();
                _border.Child = _textBlock;
            }
        }

        #endregion
    }
}

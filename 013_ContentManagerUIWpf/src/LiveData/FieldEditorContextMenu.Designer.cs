using ContentManager.UI.Wpf.Converters;
using ContentManager.UI.Wpf.Controls;
using Infragistics.Controls.Menus;
using System.Windows;
using System.Windows.Data;

namespace ContentManager.UI.Wpf.LiveData
{
    public class FieldEditorContextMenu : ContextMenuBase
    {
        private readonly XamMenuItem _navigationItem;
        private readonly XamMenuItem _fieldNameItem;
        private readonly XamMenuItem _orientationItem;
        private readonly XamMenuItem _builtinItem;
        private readonly XamMenuItem _clockItem;

        public FieldEditorContextMenu()
            : base()
        {
            Items.Add(CreateItem("Image...",
                                 "SetPaginationImageCommand",
                                 permissionName: nameof(ViewModels.LiveData.Fields.FieldEditorPermissions.CanSetPaginationImage)));

            Items.Add(_navigationItem = CreateItem("Navigation",
                                                 commandName: null,
                                                 type: ItemType.ParentItem,
                                                 permissionName: nameof(ViewModels.LiveData.Fields.FieldEditorPermissions.CanSetPaginationKind)));

            Items.Add(_fieldNameItem = CreateItem("Field Name",
                                                  commandName: null,
                                                  type: ItemType.ParentItem,
                                                  permissionName: nameof(ViewModels.LiveData.Fields.FieldEditorPermissions.CanEditFieldName)));

            Items.Add(_orientationItem = CreateItem("Orientation",
                                                  commandName: null,
                                                  type: ItemType.ParentItem,
                                                  permissionName: nameof(ViewModels.LiveData.Fields.FieldEditorPermissions.CanSetOrientation)));

            Items.Add(_builtinItem = CreateItem("Built-in...",
                                                "SetBuiltinCommand",
                                                permissionName: nameof(ViewModels.LiveData.Fields.FieldEditorPermissions.CanSetBuiltin)));
            Items.Add(_clockItem = CreateItem("Formatting",
                                              commandName: null,
                                              type: ItemType.ParentItem,
                                              permissionName: nameof(ViewModels.LiveData.Fields.FieldEditorPermissions.CanSetClock)));

            CreateCustomImageMenu();

            Items.Add(CreateItem("Formatting...",
                                "SetDataTypeCommand",
                                permissionName: nameof(ViewModels.LiveData.Fields.FieldEditorPermissions.CanConvertText)));

            Items.Add(CreateItem("Pagination...",
                                "SetPaginationCommand",
                                permissionName: nameof(ViewModels.LiveData.Fields.FieldEditorPermissions.CanSetPagination)));
            Items.Add(CreateItem("Background Image...",
                                "SetBackgroundImageCommand",
                                permissionName: nameof(ViewModels.LiveData.Fields.FieldEditorPermissions.CanSetBackgroundImage)));
            Items.Add(CreateItem("Clear Background Image",
                                "ClearBackgroundImageCommand",
                                permissionName: nameof(ViewModels.LiveData.Fields.FieldEditorPermissions.CanSetBackgroundImage),
                                objectName: "BackgroundImageUrl"));
            Items.Add(CreateItem("Highlight Image...",
                                "SetHighlightImageCommand",
                                permissionName: nameof(ViewModels.LiveData.Fields.FieldEditorPermissions.CanSetHighlightedImage)));
            Items.Add(CreateItem("Clear Highlight Image",
                                "ClearHighlightImageCommand",
                                permissionName: nameof(ViewModels.LiveData.Fields.FieldEditorPermissions.CanSetHighlightedImage),
                                objectName: "HighlightedImageUrl"));
            Items.Add(CreateItem("Highlight Filter...",
                                "SetHighlightFilterCommand",
                                permissionName: nameof(ViewModels.LiveData.Fields.FieldEditorPermissions.CanSetHighlightedImage)));
            Items.Add(CreateItem("Interactivity...",
                                "SetInteractivityCommand",
                                permissionName: nameof(ViewModels.LiveData.Fields.FieldEditorPermissions.CanSetInteractivity)));
            Items.Add(CreateItem("Bring to Front",
                                "BringToFrontCommand",
                                permissionName: nameof(ViewModels.LiveData.Fields.FieldEditorPermissions.CanBringToFrontAndSendToBack)));

            Items.Add(CreateItem("Send to Back",
                                "SendToBackCommand",
                                permissionName: nameof(ViewModels.LiveData.Fields.FieldEditorPermissions.CanBringToFrontAndSendToBack)));

            Items.Add(CreateItem("Copy Format",
                                "CopyFormatCommand",
                                permissionName: nameof(ViewModels.LiveData.Fields.FieldEditorPermissions.CanCopyFormat)));
            Items.Add(CreateItem("Paste Format",
                                "PasteFormatCommand",
                                permissionName: nameof(ViewModels.LiveData.Fields.FieldEditorPermissions.CanPasteFormat)));
            XamMenuItem copyItem = CreateItem("Copy",
                                              "CopyCommand",
                                              permissionName: nameof(ViewModels.LiveData.Fields.FieldEditorPermissions.CanCopy));
            copyItem.InputGestureText = "Ctrl+C";
            Items.Add(copyItem);

            Items.Add(CreateSeparator(permissionName: nameof(ViewModels.LiveData.Fields.FieldEditorPermissions.CanDelete)));
            XamMenuItem deleteItem = CreateItem("Delete",
                                                "DeleteCommand",
                                                permissionName: nameof(ViewModels.LiveData.Fields.FieldEditorPermissions.CanDelete));
            deleteItem.InputGestureText = "Del";
            Items.Add(deleteItem);
            base.DataContextChanged += This_DataContextChanged;
        }

        private void This_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == null)
            {
                return;
            }

            base.DataContextChanged -= This_DataContextChanged;
            ViewModels.LiveData.Fields.FieldEditorViewModel field = (ViewModels.LiveData.Fields.FieldEditorViewModel)e.NewValue;
            if (field.Permissions.CanSetBuiltin)
            {
                int index = Items.IndexOf(_builtinItem);
                Items.Insert(index + 1,
                             CreateItem("Clear Built-in",
                                        "ClearBuiltinCommand",
                                        permissionName: nameof(ViewModels.LiveData.Fields.FieldEditorPermissions.CanSetBuiltin),
                                        objectName: "Builtin"));
            }

            if (field.Permissions.CanSetClock)
            {
                System.Windows.Controls.ComboBox comboBox = CreateComboBox();
                comboBox.DisplayMemberPath = "Display";
                comboBox.SetBinding(System.Windows.Controls.ItemsControl.ItemsSourceProperty, new Binding("Items"));
                comboBox.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty,
                                    new Binding("SelectedItem") { Mode = BindingMode.TwoWay });
                _clockItem.Items.Add(new XamMenuItem { Header = comboBox,
                                                       Style = ItemStyleFromType(ItemType.SubItem) });
            }

            if (field.Permissions.CanSetPaginationKind)
            {
                _navigationItem.Items.Add(CreateCheckItem("Back", "Kind", DataModel.PaginationKind.Back));
                _navigationItem.Items.Add(CreateCheckItem("Next", "Kind", DataModel.PaginationKind.Forward));
            }

            if (field.Permissions.CanSetOrientation)
            {
                _orientationItem.Items.Add(CreateCheckItem("Horizontal", "Orientation", DataModel.ScrollOrientation.HorizontalScroll));
                _orientationItem.Items.Add(CreateCheckItem("Vertical", "Orientation", DataModel.ScrollOrientation.VerticalScroll));
            }

            if (field.Permissions.CanEditFieldName)
            {
                System.Windows.Controls.TextBox textBox = CreateTextBox();
                textBox.SetBinding(System.Windows.Controls.TextBox.TextProperty,
                                   new Binding("FieldName") { Mode = BindingMode.TwoWay });
                _fieldNameItem.Items.Add(new XamMenuItem { Header = textBox,
                                                           Style = ItemStyleFromType(ItemType.SubItem) });
            }
        }

        private void CreateCustomImageMenu()
        {
            XamMenuItem textAlignItem = CreateItem("Alignment", commandName: null, type: ItemType.ParentItem);
            textAlignItem.SetBinding(VisibilityProperty,
                                     new Binding(nameof(ViewModels.LiveData.Fields.FieldEditorViewModel.IsCustomImage))
                                     {
                                         Converter = VisibleConverter,
                                     });

            textAlignItem.Items.Add(CreateCheckItem("Top/Center", "TextAlign", System.Drawing.ContentAlignment.TopCenter));
            XamMenuItem middleItem = CreateItem("Middle", commandName: null, type: ItemType.SubItem);
            middleItem.Items.Add(CreateCheckItem("Left", "TextAlign", System.Drawing.ContentAlignment.MiddleLeft));
            middleItem.Items.Add(CreateCheckItem("Center", "TextAlign", System.Drawing.ContentAlignment.MiddleCenter));
            middleItem.Items.Add(CreateCheckItem("Right", "TextAlign", System.Drawing.ContentAlignment.MiddleRight));
            textAlignItem.Items.Add(middleItem);
            textAlignItem.Items.Add(CreateCheckItem("Bottom/Center", "TextAlign", System.Drawing.ContentAlignment.BottomCenter));

            Items.Add(textAlignItem);
        }

        private Infragistics.Controls.Menus.XamMenuItem CreateItem(string header,
                                                                   string? commandName,
                                                                   ItemType type = ItemType.Item,
                                                                   string? permissionName = null,
                                                                   string? objectName = null)
        {
            XamMenuItem item = new()
            {
                Header = header,
                Style = ItemStyleFromType(type),
            };
            if (string.IsNullOrWhiteSpace(commandName) == false)
            {
                item.SetBinding(XamMenuItem.CommandProperty, new Binding($"Commands.{commandName}"));
            }

            if (string.IsNullOrWhiteSpace(permissionName) == false)
            {
                if (string.IsNullOrWhiteSpace(objectName))
                {
                    SetVisibleBinding(item, permissionName);
                }
                else
                {
                    MultiBinding multiBinding = new() { Converter = VisibleMultiConverter };
                    multiBinding.Bindings.Add(new Binding($"Permissions.{permissionName}"));
                    multiBinding.Bindings.Add(new Binding(objectName));
                    item.SetBinding(UIElement.VisibilityProperty, multiBinding);
                }
            }
            return item;
        }

        private Infragistics.Controls.Menus.XamMenuItem CreateCheckItem(string header,
                                                                        string propertyName,
                                                                        object propertyValue)
        {
            XamMenuItem item = CreateItem(header, commandName: null, type: ItemType.SubItem);
            item.IsCheckable = true;
            item.SetBinding(XamMenuItem.IsCheckedProperty, new Binding(propertyName)
            {
                Converter = EnumConverter,
                ConverterParameter = propertyValue,
                Mode = BindingMode.TwoWay
            });
            return item;
        }

        private Infragistics.Controls.Menus.XamMenuSeparator CreateSeparator(string permissionName)
        {
            Infragistics.Controls.Menus.XamMenuSeparator separator = CreateSeparator();
            if (string.IsNullOrWhiteSpace(permissionName) == false)
            {
                SetVisibleBinding(separator, permissionName);
            }
            return separator;
        }

        private static void SetVisibleBinding(FrameworkElement item, string? permissionName)
        {
            item.SetBinding(UIElement.VisibilityProperty, new Binding($"Permissions.{permissionName}")
            {
                Converter = VisibleConverter
            });
        }

        private static readonly IMultiValueConverter VisibleMultiConverter = new BoolNullToVisibilityConverter();   
        private static readonly IValueConverter EnumConverter = new ZalvaTro.UtilWpf.Converters.EnumToBooleanConverter();
    }
}

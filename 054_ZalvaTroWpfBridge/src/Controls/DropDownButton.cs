/*
 * Keeps a toggle button's checked state and its context menu's open state in step, so the button
 * works as a drop-down. Checking or unchecking the button opens or closes the menu. The menu's own
 * Opened and Closed events write IsChecked back. A shared flag stops each side from re-triggering
 * the other. The menu is hooked up once, on the first Loaded.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ZalvaTro.WpfBridge.Controls
{
    public class DropDownButton : ToggleButton
    {
        private bool _isSettingCheckedProgrammatically;

        public DropDownButton()
        {
            // Stops right-click from opening the menu on its own, so only the checked state drives
            // it.
            ContextMenuService.SetIsEnabled(this, false);

            Loaded += DropDownButton_Loaded;
        }

        private void DropDownButton_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first keeps the hookup to a single run even if the button is loaded
            // again.
            Loaded -= DropDownButton_Loaded;

            InitializeContextMenu();
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);

            UpdateContextMenuIsOpen();
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);

            UpdateContextMenuIsOpen();
        }

        private void UpdateContextMenuIsOpen()
        {
            if (_isSettingCheckedProgrammatically)
            {
                return;
            }

            var contextMenu = ContextMenu;

            if (contextMenu != null)
            {
                contextMenu.IsOpen = IsChecked == true;
            }
        }

        private void InitializeContextMenu()
        {
            if (ContextMenu is {} contextMenu)
            {
                contextMenu.PlacementTarget = this;

                contextMenu.Closed += ContextMenu_ClosedOrOpened;
                contextMenu.Opened += ContextMenu_ClosedOrOpened;
            }
        }

        private void ContextMenu_ClosedOrOpened(object sender, RoutedEventArgs e)
        {
            if (_isSettingCheckedProgrammatically)
            {
                return;
            }

            if (ContextMenu is {} contextMenu && contextMenu == sender)
            {
                // Setting IsChecked below runs OnChecked or OnUnchecked. With the flag set,
                // UpdateContextMenuIsOpen returns without touching the menu again.
                _isSettingCheckedProgrammatically = true;

                try
                {
                    IsChecked = contextMenu.IsOpen;
                }

                finally
                {
                    _isSettingCheckedProgrammatically = false;
                }
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ContentManager.DataModel;

namespace ContentManager.UI.Forms.Controls
{
    /// <summary>
    /// Fills a combo box with the player commands (<see cref="PlayerCommand.AllCommands"/>), shown
    /// by description, and reads or sets its selection as a command type or a command name.
    /// </summary>
    public class PlayerCommandComboBox
    {
        private const string NoneCaption = "(None)";

        private readonly ComboBox _comboBox;
        private bool _canSelectNone;
        private ISet<string> _supportedCommands;

        public PlayerCommandComboBox(ComboBox comboBox)
        {
            _comboBox = comboBox ?? throw new ArgumentNullException(nameof(comboBox));
            Populate();
        }

        /// <summary>
        /// Whether the list starts with a "(None)" entry, which reads as no command.
        /// </summary>
        public bool CanSelectNone
        {
            get => _canSelectNone;
            set
            {
                _canSelectNone = value;
                Populate();
            }
        }

        /// <summary>
        /// The command names listed; null lists every command.
        /// </summary>
        public ISet<string> SupportedCommands
        {
            get => _supportedCommands;
            set
            {
                _supportedCommands = value;
                Populate();
            }
        }

        /// <summary>
        /// The selected command, or null when nothing or "(None)" is selected. Setting null
        /// selects "(None)" if listed, else clears the selection.
        /// </summary>
        public PlayerCommandType SelectedCommandType
        {
            get => (_comboBox.SelectedItem as CommandItem)?.CommandType;
            set => SelectedCommandName = value?.CommandName;
        }

        /// <summary>
        /// The selected command's name (<see cref="PlayerCommandType.CommandName"/>). A name that
        /// is not listed selects as null does.
        /// </summary>
        public string SelectedCommandName
        {
            get => SelectedCommandType?.CommandName;
            set
            {
                object selected = null;
                foreach (var item in _comboBox.Items)
                {
                    if (item is CommandItem c
                            ? value != null && string.Equals(c.CommandType.CommandName, value, StringComparison.Ordinal)
                            : value == null)
                    {
                        selected = item;
                        break;
                    }
                }
                _comboBox.SelectedItem = selected;
                if (selected == null)
                    _comboBox.SelectedIndex = -1;
            }
        }

        private void Populate()
        {
            var selectedName = SelectedCommandName;
            // Only a selection there was is restored: the owner's selection handler may not be wired up yet.
            var hadSelection = _comboBox.SelectedIndex >= 0;
            var commands = PlayerCommand.AllCommands()
                .Where(c => _supportedCommands == null || _supportedCommands.Contains(c.CommandName))
                .OrderBy(c => c.Description, StringComparer.CurrentCultureIgnoreCase);

            _comboBox.BeginUpdate();
            _comboBox.Items.Clear();
            if (_canSelectNone)
                _comboBox.Items.Add(NoneCaption);
            foreach (var command in commands)
                _comboBox.Items.Add(new CommandItem(command));
            _comboBox.EndUpdate();

            if (hadSelection)
                SelectedCommandName = selectedName;
        }

        private sealed class CommandItem
        {
            public CommandItem(PlayerCommandType commandType)
            {
                CommandType = commandType;
            }

            public PlayerCommandType CommandType { get; }

            public override string ToString() => CommandType.Description;
        }
    }
}

/*
 * Turns a keyboard-event behavior into either a synthetic key press or a toggle of a modifier key.
 * Active modifiers are stored per region player in the template player's shared ActiveControlKeys
 * map. Toggling edits that map under its lock, and a custom key press reads every region's entries
 * to build the modifier prefix sent along with the key. Each perform raises the static
 * KeyboardClickEvent with the keys actually sent and then finishes.
 */
using System;
using System.Text;
using System.Collections.Generic;

using ContentManager.DataModel;
using Signage.Regions;
using Signage.Playlists;

namespace Signage.Performers
{
    /// <summary>
    /// Carries the player, the behavior and the sent key text to KeyboardClickEvent handlers.
    /// EventKeys is empty for modifier toggles and when no keyboard handler exists.
    /// </summary>
    public class KeyboardEventEventArgs : EventArgs
    {
        IPlayer _player;
        KeyboardEventBehavior _keb;
        string _keyboardEventKeys;

        public KeyboardEventEventArgs(IPlayer player, KeyboardEventBehavior keb, string keyboardEventKeys)
        {
            _player = player;
            _keb = keb;
            _keyboardEventKeys = keyboardEventKeys;
        }

        public virtual IPlayer Player { get { return _player; } }
        public virtual KeyboardEventBehavior Behavior { get { return _keb; } }
        public virtual string EventKeys { get { return _keyboardEventKeys; } }
    }

    internal class KeyboardEventPerformer : InteractionPerformer
    {
        private readonly IKeyboardHandler _keyboardHandler;

        /// <summary>
        /// Static, so subscribers hear clicks from every keyboard performer, whatever its host.
        /// </summary>
        public static event EventHandler<KeyboardEventEventArgs> KeyboardClickEvent;

        public KeyboardEventPerformer(IPlayer hostPlayer, KeyboardEventBehavior behavior, IKeyboardHandler keyboardHandler, PlayReason reason)
            : base(hostPlayer, behavior, reason)
        {
            _keyboardHandler = keyboardHandler;
        }

        protected override void PerformLocal()
        {
            var beh = (KeyboardEventBehavior)Behavior;
            // Keys passed to the keyboard handler, reported with the event; empty when none are sent.
            string sentKeys = string.Empty;

            if (beh.TypeOfKey == KeyboardEventBehavior.KeyType.CUSTOM)
            {
                // Without a keyboard handler nothing is sent, but the event is still raised with
                // empty keys and the performer still finishes.
                if (_keyboardHandler != null)
                {
                    var keyState = ControlKeyState;
                    // Example: with Shift and Ctrl active and event key "a", sentKeys becomes
                    // "+^a". The handler receives the state and the bare key separately.
                    sentKeys = keyState.SendKeysPrefix + beh.EventKey;
                    _keyboardHandler.SendKeys(keyState, beh.EventKey);
                }
            }
            else
            {
                // If the key type is a special key, for example Control, toggle it on the current player
                ToggleControlKey(beh.TypeOfKey);
            }

            KeyboardClickEvent?.Invoke(this, new KeyboardEventEventArgs(this.HostPlayer, beh, sentKeys));

            OnFinished(EventArgs.Empty);
        }

        // Container of states of control keys
        private KeyboardEventControlKeyState ControlKeyState
        {
            // Modifiers from every region of the template count, not only this host's, and a
            // repeated modifier just sets the same flag again. A host that is not a region player
            // yields all flags false.
            get
            {
                var states = new KeyboardEventControlKeyState();
                RegionPlayer player = HostPlayer as RegionPlayer;
                if (player == null) return states;
                var ackeys = player.TemplatePlayer.ActiveControlKeys;
                // ToggleControlKey takes the same lock on this dictionary, so reads and toggles of
                // the shared map do not interleave.
                lock (ackeys)
                {
                    foreach (var kvp in ackeys)
                    {
                        foreach (var key in kvp.Value)
                        {
                            switch (key)
                            {
                                case KeyboardEventBehavior.KeyType.SHIFT:
                                    states.Shift = true; break;
                                case KeyboardEventBehavior.KeyType.CTRL:
                                    states.Ctrl = true; break;
                                case KeyboardEventBehavior.KeyType.ALT:
                                    states.Alt = true; break;
                                default:
                                    // Only Shift, Ctrl and Alt are expected in the map; any other
                                    // key type stored there makes reading the state throw.
                                    throw new InvalidOperationException("Unexpected control key: " + key);
                            }
                        }
                    }
                }
                return states;
            }
        }

        /// <summary>
        /// Hosts that are not region players are ignored. For a region, the key is added to or
        /// removed from that region's list, and the entry is dropped when its last key turns off,
        /// so an empty list never stays in the map. Example: with [Shift] active, toggling Shift
        /// removes the entry, while toggling Ctrl gives [Shift, Ctrl].
        /// </summary>
        private void ToggleControlKey(KeyboardEventBehavior.KeyType keyType)
        {
            RegionPlayer player = HostPlayer as RegionPlayer;
            if (player != null)
            {
                var ackeys = player.TemplatePlayer.ActiveControlKeys;
                lock (ackeys)
                {
                    IList<KeyboardEventBehavior.KeyType> keytypes;
                    if (ackeys.TryGetValue(player, out keytypes))
                    {
                        if (keytypes.Contains(keyType))
                        {
                            if (keytypes.Count == 1) // remove last on-key, so turned off
                                ackeys.Remove(player);
                            else // remove key, but other on-keys exist, so stays on
                                keytypes.Remove(keyType);
                        }
                        else
                        {
                            keytypes.Add(keyType); // add key, turns on
                        }
                    }
                    else // currently no key on
                    {
                        keytypes = new List<KeyboardEventBehavior.KeyType> { keyType }; // turns on
                        ackeys[player] = keytypes;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Snapshot of which modifiers are held, built from the shared map at the moment a custom key
    /// is sent.
    /// </summary>
    public class KeyboardEventControlKeyState
    {
        public bool Shift { get; set; }
        public bool Ctrl { get; set; }
        public bool Alt { get; set; }

        /// <summary>
        /// The order is fixed as Shift, Ctrl, Alt, whatever order the keys were toggled in. With no
        /// modifier held the prefix is empty.
        /// </summary>
        public string SendKeysPrefix
        {
            get
            {
                //Используем символы .NET.Send: '+' для клавиши SHIFT, '^' для клавиши CTRL и '%' для клавиши ALT.
                var prefix = new StringBuilder();
                if (Shift) prefix.Append('+');
                if (Ctrl) prefix.Append('^');
                if (Alt) prefix.Append('%');
                return prefix.ToString();
            }
        }
    }
}

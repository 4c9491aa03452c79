using System;
using System.Linq;
using System.Windows.Forms;
using ContentManager.DataModel;

namespace ContentManager.UI.PropertyControls
{
    /// <summary>
    /// Picks a location's player platform. A location under another one can also inherit its parent's platform; the
    /// Inherited entry then names the platform it gives (the nearest ancestor's that is set).
    /// </summary>
    public class PlayerPlatformDropDownControl : ComboBox
    {
        sealed class Entry
        {
            public Entry(PlayerPlatform platform, string text)
            {
                Platform = platform;
                Text = text;
            }

            public PlayerPlatform Platform { get; }

            public string Text { get; }

            public override string ToString() => Text;
        }

        public PlayerPlatformDropDownControl()
        {
            DropDownStyle = ComboBoxStyle.DropDownList;
        }

        /// <summary>Fills the list with the platforms the location can take.</summary>
        public void Initialize(Location location)
        {
            Items.Clear();
            foreach (PlayerPlatform platform in Enum.GetValues(typeof(PlayerPlatform)))
            {
                if (platform == PlayerPlatform.Undefined)
                    continue;
                if (platform == PlayerPlatform.Inherited)
                {
                    var parent = location?.ParentLocation;
                    if (parent == null)
                        continue;
                    var inherited = parent.GetEffectivePlayerPlatform().Item1;
                    Items.Add(new Entry(platform, "Inherited (" + inherited + ")"));
                    continue;
                }
                Items.Add(new Entry(platform, platform.ToString()));
            }
        }

        /// <summary>The platform chosen; Undefined when none is.</summary>
        public PlayerPlatform SelectedPlatform
        {
            get => (SelectedItem as Entry)?.Platform ?? PlayerPlatform.Undefined;
            set => SelectedItem = Items.Cast<Entry>().FirstOrDefault(e => e.Platform == value);
        }
    }
}

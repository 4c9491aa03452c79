/*
 * Pairs an effect's display name with its metadata for the option list; the name-only constructor
 * leaves Data null for effects without metadata.
 */
using ContentManager.Util;

namespace ContentManager.UI.ViewModels.PropertyPanel
{
    public class EffectWrapper
    {
        public EffectMetadata Data { get; set; }

        public string DisplayName { get; set; }

        public EffectWrapper(EffectMetadata effect)
        {
            this.Data = effect;
            this.DisplayName = effect.Name;
        }

        public EffectWrapper(string effectName)
        {
            this.Data = null;
            this.DisplayName = effectName;
        }
    }
}

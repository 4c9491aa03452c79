/*
 * Text item that shows a meter level. Each change to Level rebuilds Text as "{Meter Level " plus
 * the level plus "}", and equality, hashing and copying all include Level.
 */
using System;
using ZalvaTro.Base;

namespace ContentManager.DataModel
{
    public class ProgressiveMeterData : FreeFormTextData
    {
        private string _level = "0";

        public ProgressiveMeterData()
        {
            _width = 200;
            _height = 60;
            // Called after the size is set, so Text starts as "{Meter Level 0}" from the default
            // level.
            UpdateText();
        }

        private void UpdateText()
        {
            Text = "{Meter Level " + Level + "}";
        }

        [ExternalProperty("property_meterLevel")]
        public virtual string Level
        {
            get { return _level; }
            // Text is rebuilt on every set, so a null level gives "{Meter Level }".
            set { _level = value; UpdateText(); }
        }

        public override bool Equals(object obj)
        {
            ProgressiveMeterData pmd = obj as ProgressiveMeterData;
            if (pmd == null)
            {
                return false;
            }
            return (base.Equals(obj) && EqualsHelpers.ObjectEquals(Level, pmd.Level));
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() ^ EqualsHelpers.ObjectGetHashCode(Level);
        }

        public override void Assign(object source)
        {
            if (this == source)
            {
                return;
            }

            base.Assign(source);

            ProgressiveMeterData pmd = (ProgressiveMeterData)source;
            Level = pmd.Level;
        }
    }
}

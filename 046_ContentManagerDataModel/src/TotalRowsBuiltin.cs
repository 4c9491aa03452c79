/*
 * Built-in field for a row total whose single flag chooses between counting rows and counting
 * bands. The description, equality, hashing and cloning all depend on that flag alone.
 */
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    public class TotalRowsBuiltin : FieldDataBuiltin
    {
        private bool _isOnlyVisibleRows;

        #region Properties

        /// <summary>
        /// XmlSerializer skips this flag.
        /// </summary>
        [XmlIgnore]
        public virtual bool IsOnlyVisibleRows
        {
            get => _isOnlyVisibleRows;
            set => _isOnlyVisibleRows = value;
        }

        #endregion

        public override string Description =>_isOnlyVisibleRows ? "[Total bands]" : "[Total rows]";

        #region Overrides of Object

        /// <summary>
        /// Two instances are equal exactly when their flags match.
        /// </summary>
        public override bool Equals(object obj)
        {
            TotalRowsBuiltin other = obj as TotalRowsBuiltin;

            if (other == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            
            return IsOnlyVisibleRows == other.IsOnlyVisibleRows;
        }

        public override int GetHashCode() => IsOnlyVisibleRows.GetHashCode();

        #endregion

        #region Overrides of FieldDataBuiltin

        /// <summary>
        /// The clone copies the flag, so it equals the original.
        /// </summary>
        public override object Clone() => new TotalRowsBuiltin { IsOnlyVisibleRows = IsOnlyVisibleRows };

        #endregion
    }
}

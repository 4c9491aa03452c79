/*
 * Built-in field for the total page count. Every instance equals every other, so a clone is just a
 * fresh instance, and all instances share one type-based hash code.
 */
namespace ContentManager.DataModel
{
    public class TotalPagesBuiltin : FieldDataBuiltin
    {
        public const string TotalPagesKey = "_TotalPages";
        
        #region Overrides of FieldDataBuiltin

        public override string Description => "[Total pages]";

        public override object Clone() => new TotalPagesBuiltin();

        #endregion

        #region Overrides of Object

        public override bool Equals(object obj) => obj is TotalPagesBuiltin;

        public override int GetHashCode() => typeof(TotalPagesBuiltin).GetHashCode();

        #endregion
    }
}

/*
 * Data format with no settings of its own: ToString returns a fixed label, and any two
 * SqlDataFormat instances compare equal.
 */
namespace ContentManager.DataModel
{
    [ExternalProperty(160)]
    public class SqlDataFormat : DataFormat
    {
        #region Overrides

        public override string ToString()
        {
            return "SQL data";
        }

        public override bool Equals(object other)
        {
            return (other is SqlDataFormat);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion
    }
}

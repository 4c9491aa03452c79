/*
 * Data format with no settings of its own: ToString returns a fixed label, and any two
 * OperaDataFormat instances compare equal.
 */
namespace ContentManager.DataModel
{
    [ExternalProperty(210)]
    public class OperaDataFormat : DataFormat
    {

        #region Overrides

        public override string ToString()
        {
            return "Opera data";
        }

        public override bool Equals(object that)
        {
            return (that is OperaDataFormat);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion

    }
}

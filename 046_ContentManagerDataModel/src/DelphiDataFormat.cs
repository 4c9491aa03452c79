
namespace ContentManager.DataModel
{
    /// <summary>
    /// A delphi data format instance is a specification describing the format of a data source
    /// that is to be connected to and managed with delphi functionality of the player.
    /// </summary>
    [ExternalProperty(180)]
    public class DelphiDataFormat : DataFormat
    {
        public override string ToString()
        {
            return "Delphi data";
        }

        public override bool Equals(object that)
        {
            // Same rule as the other setting-less formats: any two instances are equal.
            return that is DelphiDataFormat;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}

/*
 * Marks a column recognised as X, Y, Floor, Zone or Egress, which is read through dedicated
 * properties.
 */
namespace ContentManager.UI.Wayfinding
{
    using ViewModels.Wayfinding;

    internal class LocationImporterSystemColumn : LocationImporterColumn
    {
        public LocationImporterSystemColumn(string name, int index)
            : base(name, index)
        {
        }

        public override string DisplayCategory => "System";
    }
}

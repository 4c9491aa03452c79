/*
 * Marks any other column; it can take a destination name, and its values become asset attributes,
 * which are created when missing.
 */
namespace ContentManager.UI.Wayfinding
{
    using ViewModels.Wayfinding;

    internal class LocationImporterUserColumn : LocationImporterColumn
    {
        public LocationImporterUserColumn(string name, int index)
            : base(name, index)
        {
        }

        public override bool CanProvideDestination => true;
        public override string DisplayCategory => "User";
    }
}

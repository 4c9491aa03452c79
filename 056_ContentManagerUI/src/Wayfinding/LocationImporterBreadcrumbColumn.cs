/*
 * Marks a column whose header had the breadcrumb prefix; the importer writes its values into
 * location variables.
 */
namespace ContentManager.UI.Wayfinding
{
    using ViewModels.Wayfinding;

    internal class LocationImporterBreadcrumbColumn : LocationImporterColumn
    {
        public LocationImporterBreadcrumbColumn(string name, int index)
            : base(name, index)
        {
        }

        public override string DisplayCategory => "Breadcrumb";
    }
}

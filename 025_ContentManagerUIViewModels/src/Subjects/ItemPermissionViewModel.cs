/*
 * Grid row for one access control entry of a subject, pairing the entry's allow or deny access and
 * operation text with the item, type and location of the level it protects. Those three columns
 * and Level come from a SearchResultViewModel built for the level at construction. AllowOrDeny
 * holds a resource key, which AllowOrDenyLocalized turns into display text.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using ContentManager.UI.ViewModels.Search;
using static Logging;

namespace ContentManager.UI.ViewModels.Subjects
{
    /// <summary>
    /// Use an instance of this class as the grid item view model for a permission for an item / subject pair.
    /// </summary>
    public class ItemPermissionViewModel : ZalvaTro.UtilWpf.ViewModels.MvvmViewModelBase
    {
        private const string AllowPermission = "subjectpermission-Allow";
        private const string DenyPermission = "subjectpermission-Deny";

        private SearchResultViewModel _searchResult;

        public ItemPermissionViewModel(AccessControlEntry ace, ILevel level, IDataLookupHelper dataHelper)
        {
            _searchResult = SearchResultViewModel.CreateInstance(level, dataHelper);
            // Only Deny maps to the deny key; every other access value is shown as allow.
            AllowOrDeny = ace.Access == OperationAccess.Deny ? DenyPermission : AllowPermission;
            Permission = OperationDescriptor.Text(ace.Operation);
        }

        public string Permission { get; private set; }

        public string AllowOrDeny { get; private set; }

        public string AllowOrDenyLocalized
        {
            get
            {
                // TryFindResource returns null when the key is not in the current application's
                // resources, so a missing key gives null rather than an exception.
                return !String.IsNullOrWhiteSpace(AllowOrDeny) ? 
                       (string)System.Windows.Application.Current.TryFindResource(AllowOrDeny) : String.Empty;
            }
        }

        public string Item
        {
            get { return _searchResult.Item; }
        }

        public string Type
        {
            get { return _searchResult.Type; }
        }

        public string Location
        {
            get { return _searchResult.Location; }
        }

        public ILevel Level
        {
            get { return _searchResult.Level; }
        }


    }

}

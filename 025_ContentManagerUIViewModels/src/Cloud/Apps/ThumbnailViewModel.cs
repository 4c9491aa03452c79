/*
 * Edits a thumbnail path that lives elsewhere, reading and writing it only through the getter and
 * setter delegates given at construction. The view is refreshed from that path, and the selection
 * is valid only when it points to a file that exists on disk. The browse dialog gets a content
 * creator whose every member returns null.
 */
using ContentManager.DataModel;
using ContentManager.UI.Shared;
using ContentManager.UI.ViewModels.DynamicUrls;
using ContentManager.UI.ViewModels.PropertyPanel;
using ZalvaTro.Download.Context;
using System;
using System.IO;

namespace ContentManager.UI.ViewModels.Cloud.Apps;

public class ThumbnailViewModel : ImagePropertyViewModel
{
    private bool _hasValidSelection;

    public ThumbnailViewModel( Func<string> getter, Action<string> setter )
    {
        Getter = getter ?? throw new ArgumentNullException( nameof( getter ) );
        Setter = setter ?? throw new ArgumentNullException( nameof( setter ) );
    }

    private Func<string> Getter { get; }
    private Action<string> Setter { get; }

    /// <summary>
    /// A null or whitespace path gives no URL; the getter is called again to build the URL.
    /// </summary>
    private DynamicUrl Url => string.IsNullOrWhiteSpace( Getter() )
        ? null
        : new DynamicUrl( Getter() );

    public bool HasValidSelection {
        get => _hasValidSelection;
        set => SetProperty( ref _hasValidSelection, value, nameof( HasValidSelection ) );
    }

    protected override void UpdateView()
    {
        Label = null;

        UpdateViewWithUrl(Url);

        // A null URL passes null to File.Exists, which returns false, so a blank path is never a
        // valid selection.
        HasValidSelection = HasSelection && File.Exists(Url?.Path );
    }

    public void Update()
    {
        UpdateView();
    }

    /// <summary>
    /// A null URL clears the stored path through the setter, and the view is then rebuilt from it.
    /// </summary>
    public override void ChangeUrl( DynamicUrl newUrl )
    {
        Setter( newUrl?.Path );
        UpdateView();
    }


    public override UrlBrowseViewModel GetViewModelForDialog()
    {
        UrlBrowseViewModel viewModel = new UrlBrowseViewModel(new BasicContext(), Array.Empty<Type>(), null, new ContentCreator());
        viewModel.SetDynamicUrl( Url );

        return viewModel;
    }

    private class ContentCreator : IContentCreator
    {
        public ContentCategory CreateAndAddCategory( ContentCategory parentCategory = null )
        {
            return null;
        }

        public Content CreateNewContent( Type contentType, ContentCategory parentCategory )
        {
            return null;
        }

        public string GetClient()
        {
            return null;
        }
    }
}

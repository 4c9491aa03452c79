/*
 * Event arguments for asking a handler to show a parameter editor. The handler reads Data and
 * PlayerContext, may replace Data with the edited result, and sets EditWasAccepted to report
 * whether the edit was kept.
 */
using ContentManager.DataModel;
using ZalvaTro.Download.Context;

namespace ContentManager.UI.ViewModels.Apps;

public class ShowParameterEditorEventArgs<T> : EventArgs {
    public ShowParameterEditorEventArgs(T? data, IPlayerContext? playerContext) {
        Data = data;
        PlayerContext = playerContext;
    }

    public IPlayerContext? PlayerContext { get; }
    public bool EditWasAccepted { get; set; }
    public T? Data { get; set; }
}

/// <summary>
/// The content feed variant also passes the content types the editor may offer.
/// </summary>
public class ShowContentFeedEditorEventArgs : ShowParameterEditorEventArgs<IEnumerable<AppContentFeedTableData>> {
    public ShowContentFeedEditorEventArgs(IEnumerable<AppContentFeedTableData>? data, IEnumerable<Type>? contentTypes, IPlayerContext? playerContext) : base(data, playerContext) {
        ContentTypes = contentTypes;
    }

    public IEnumerable<Type>? ContentTypes { get; }
}

using ContentManager.DataModel;
using ZalvaTro.Download.Context;
using System;
using System.Collections.Generic;

namespace ContentManager.UI.Shared;

/// <summary>
/// Provides a contract which any UI components involved in the provision of editing and configuration
/// of values pertaining to instances of <see cref="DynamicUrl" /> resources for
/// both uploading non-existent assets to target files and assigning values
/// to existing file assets.
/// </summary>
public interface IDynamicUrlEditor
{
    /// <summary>
    /// Gets/sets whether the current <see cref="DynamicUrlEditor" /> can allow changes
    /// to <see cref="DynamicUrl.DynamicUrlBehavior" /> instances.
    /// </summary>
    bool CanChangeDeploymentBehavior { get; set; }

    /// <summary>
    /// Gets/sets whether the current <see cref="DynamicUrlEditor" /> can upload new assets.
    /// </summary>
    bool CanUpload { get; set; }

    /// <summary>
    /// Gets/sets the context for the active player instance.
    /// </summary>
    IPlayerContext Context { get; set; }

    /// <summary>
    /// Gets/sets the <see cref="DynamicUrl" /> to be edited.
    /// </summary>
    DynamicUrl DynamicUrl { get; set; }

    /// <summary>
    /// Gets the set of valid extensions of content associated with a file-based <see cref="DynamicUrl" />
    /// </summary>
    IEnumerable<string> ValidExtensions { get; set; }

    /// <summary>
    /// Gets/sets an open file dialog with a custom filter to the <see cref="OpenFileDialog.Filter" /> property.
    /// </summary>
    string FileDialogFilter { get; set; }

    /// <summary>
    /// Sets a <see cref="HashSet{T}"/> type containing <see cref="DynamicUrlBehavior"/> behaviors
    /// that the uploader will allow.
    /// </summary>
    HashSet<DynamicUrlBehavior> BehaviorFilter { set; }

    /// <summary>
    /// Hides the deployment behavior options of the editor.
    /// </summary>
    void HideDeploymentBehavior();

    /// <summary>
    /// Gets/sets a value indicating whether the editor is read-only and read-only operation is allowed.
    /// </summary>
    bool IsReadOnly { get; set; }

    /// <summary>
    /// Whether the user interface control is in a valid state.
    /// </summary>
    bool IsValid { get; }

    /// <summary>
    /// Gets/sets whether validation performed by a component is a major component of the user interface state.
    /// </summary>
    bool UseValidation { get; set; }

    /// <summary>
    /// Whether the editor offers a folder button.
    /// </summary>
    bool ShowFolderButton { get; set; }

    /// <summary>
    /// Whether every method is allowed, with no restriction.
    /// </summary>
    bool AllowAllMethods { get; set; }

    /// <summary>
    /// Tests whether the URL in <see cref="DynamicUrl" /> is resolvable
    /// to another resource.
    /// </summary>
    void TestUrl();

    /// <summary>
    /// Returns the path to the uploaded file associated with the <see cref="DynamicUrl" />
    /// property.
    /// </summary>
    string? UploadedFilePath { get; }

    /// <summary>
    /// Occurs when a property value has changed or the editor detects any condition
    /// in the state informing upstream parents to requery (and/or revalidate) data in the editing grid.
    /// </summary>
    event EventHandler? StateChanged;
};

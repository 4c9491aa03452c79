namespace ZalvaTro.UtilWpf.ViewModels;

/// <summary>
/// Event information sent from the view model to the UI control whenever the
/// view model wants to prompt the user with a browse dialog.  In other words
/// this event requests that the UI control show a file or folder browse
/// dialog.
/// </summary>
public class ShowBrowseDialogEventArgs : EventArgs
{
    /// <summary>
    /// Constructor to create a browse event to browse for a folder.
    /// </summary>
    /// <param name="browseForFolder">When true means the user realized a
    /// browse for folder dialog.  When false then it means a file dialog.
    /// </param>
    public ShowBrowseDialogEventArgs(bool browseForFolder)
    {
        // FileDialogFilter stays null with this constructor, even when browseForFolder is false.
        BrowseForFolder = browseForFolder;
    }

    /// <summary>
    /// Constructor to create a browse event to browse for a file.
    /// </summary>
    /// <param name="fileDialogFilter"> The file dialog filter if browse for
    /// file is performed. This is ignored if
    /// <see cref="BrowseForFolder" /> flag is true.
    /// </param>
    public ShowBrowseDialogEventArgs(string fileDialogFilter)
    {
        // A filter always means a file dialog, so the folder flag is forced off.
        BrowseForFolder = false;
        FileDialogFilter = fileDialogFilter;
    }

    /// <summary>
    ///    True when the browse dialog is a folder dialog.
    /// </summary>
    public bool BrowseForFolder { get; private set; }

    /// <summary>
    /// The selected folder or file path.
    /// </summary>
    public string? Path { get; set; }

    /// <summary>
    /// The file dialog file type filter used when
    /// <see cref="BrowseForFolder" /> == false.
    /// </summary>
    public string? FileDialogFilter { get; private set; }
}

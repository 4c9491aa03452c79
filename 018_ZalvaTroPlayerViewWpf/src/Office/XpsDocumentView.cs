/*
 * Displays an XPS document from the player's DocumentPath in a DocumentViewer, whose control
 * template is replaced from an embedded XAML resource when one loads. Each start opens the file
 * read-only, shows its fixed document sequence, closes the previous document and fits the page
 * height. Disposal closes the last document.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Xps.Packaging;

using static Logging;
using Signage.Contents;
using Signage.Office;

namespace ZalvaTro.PlayerViewWpf.Office
{
  public class XpsDocumentView : TypedContentPlayerView<MicrosoftOfficePlayer>
  {
    #region Construction / destruction

    public XpsDocumentView(MicrosoftOfficePlayer mop, RegionPlayerView regionView)
      : base(mop, regionView)
    {
      _docViewer = new DocumentViewer();

      try
      {
        // If loading the resource fails, only a warning is logged and the viewer keeps its default
        // template.
        using(var xamlStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ZalvaTro.PlayerViewWpf.Office.XpsDocumentViewControlTemplate.xaml"))
        { _docViewer.Template = (ControlTemplate)XamlReader.Load(xamlStream); }
      }
      catch(Exception ex)
      { Logger.Warn("Failed to override ControlTemplate for DocumentViewer.", ex); }

      Children.Add(_docViewer);
    }

    #endregion Construction / destruction

    #region TypedContentPlayerView members

    protected override System.Threading.Tasks.Task HandlePlayerStarting(StartingEventArgs e)
    {
      var xpsDoc = new XpsDocument(TypedPlayer.DocumentPath, FileAccess.Read);
      var previousDoc = _xpsDocument;
      _xpsDocument = xpsDoc;
      // The viewer is pointed at the new document before the previous one is closed.
      _docViewer.Document = xpsDoc.GetFixedDocumentSequence();
      if(previousDoc != null)
      { previousDoc.Close(); }

      _docViewer.FitToHeight();

      return System.Threading.Tasks.Task.CompletedTask;
    }

    #endregion TypedContentPlayerView members

    #region Dispose

    protected override void Dispose(bool disposing)
    {
      if(IsDisposed)
      { return; }

      if(_docViewer != null)
      {
        try
        {
          // Falls back to the viewer's own document when no opened document is stored.
          var xpsDoc = _xpsDocument ?? _docViewer.Document as XpsDocument;
          if(xpsDoc != null)
          { xpsDoc.Close(); }
        }
        catch(Exception ex)
        { Logger.Error("Error cleaning up DocumentViewer.", ex); }
        finally
        {
          // The fields are cleared even when Close throws.
          _xpsDocument = null;
          _docViewer = null;
        }
      }

      base.Dispose(disposing);
    }

    #endregion Dispose

    #region Fields

    DocumentViewer _docViewer;

    XpsDocument _xpsDocument;

    #endregion Fields
  }
}

/*
 * Event data naming a subject by id together with the kind of dialog to open for it.
 */
using System;

namespace ContentManager.UI.ViewModels.Cloud.Admin;

public class ShowDialogEventArgs : EventArgs
{
  public ShowDialogEventArgs(string id, ShowDialogType dialogType)
  {
    Id = id;
    DialogType = dialogType;
  }

  public string Id { get; }

  public ShowDialogType DialogType { get; }
}

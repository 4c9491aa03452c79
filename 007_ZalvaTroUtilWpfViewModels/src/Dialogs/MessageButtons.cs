/*
 * Button sets a message dialog can show.
 */
namespace ZalvaTro.UtilWpf.ViewModels.Dialogs;

#nullable disable

public enum MessageButtons
{
    YesNo = 0,
    YesNoCancel = 1,
    OKCancel = 2
}

/*
 * Results a message dialog can return, one for each button in the MessageButtons sets.
 */
namespace ZalvaTro.UtilWpf.ViewModels.Dialogs;

#nullable disable

public enum MessageResult
{
    Yes = 0,
    No = 1,
    Cancel = 2,
    OK = 3
}

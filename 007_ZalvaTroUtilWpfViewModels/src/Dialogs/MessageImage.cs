/*
 * Icon kinds a message dialog can display.
 */
namespace ZalvaTro.UtilWpf.ViewModels.Dialogs;

public enum MessageImage
{
    Information = 0,
    Warning = 1,
    Error = 2,
}

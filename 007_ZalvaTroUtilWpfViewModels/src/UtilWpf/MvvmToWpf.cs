using System.Windows;
using ZalvaTro.UtilWpf.ViewModels.Dialogs;

namespace ZalvaTro.UtilWpf;

/// <summary>
/// Shows the message boxes view models ask for through the messenger (MessageInfo, MessageCustom) as WPF message
/// boxes, and hands the user's choice back to a MessageCustom's callback.
/// </summary>
public static class MvvmToWpf
{
    public static void HandleErrorMessage(MessageInfo message)
    {
        MessageBox.Show(message.Message, message.Caption, MessageBoxButton.OK, ToImage(message.Icon));
    }

    public static void HandleCustomMessage(MessageCustom message)
    {
        var result = MessageBox.Show(message.Message, message.Caption, ToButtons(message.Buttons), ToImage(message.Icon),
            ToResult(message.DefaultResult));
        message.ProcessCallback(FromResult(result));
    }

    private static MessageBoxImage ToImage(MessageImage image) => image switch
    {
        MessageImage.Warning => MessageBoxImage.Warning,
        MessageImage.Error => MessageBoxImage.Error,
        _ => MessageBoxImage.Information,
    };

    private static MessageBoxButton ToButtons(MessageButtons buttons) => buttons switch
    {
        MessageButtons.YesNo => MessageBoxButton.YesNo,
        MessageButtons.YesNoCancel => MessageBoxButton.YesNoCancel,
        _ => MessageBoxButton.OKCancel,
    };

    private static MessageBoxResult ToResult(MessageResult result) => result switch
    {
        MessageResult.Yes => MessageBoxResult.Yes,
        MessageResult.No => MessageBoxResult.No,
        MessageResult.OK => MessageBoxResult.OK,
        _ => MessageBoxResult.Cancel,
    };

    private static MessageResult FromResult(MessageBoxResult result) => result switch
    {
        MessageBoxResult.Yes => MessageResult.Yes,
        MessageBoxResult.No => MessageResult.No,
        MessageBoxResult.OK => MessageResult.OK,
        _ => MessageResult.Cancel,
    };
}

using System.Windows;
using CommunityToolkit.Mvvm.Messaging;
using ZalvaTro.UtilWpf.ViewModels.Dialogs;

namespace ZalvaTro.UtilWpf.Dialogs;

/// <summary>
/// A one-line input dialog over an <see cref="InputBoxViewModel"/>: the caller sets its title, prompt and text; the
/// view model's submit (OK, when it allows it) closes the dialog with a true result, Cancel with false.
/// </summary>
public partial class InputBox : Window
{
    public InputBox()
    {
        InitializeComponent();
        ViewModel = new InputBoxViewModel();
        DataContext = ViewModel;
        StrongReferenceMessenger.Default.Register<InputBox, InputBoxViewModel.SubmitMessage>(this, static (r, m) => r.DialogResult = true);
        Loaded += (s, e) => InputTextBox.Focus();
    }

    public InputBoxViewModel ViewModel { get; }

    protected override void OnClosed(System.EventArgs e)
    {
        StrongReferenceMessenger.Default.UnregisterAll(this);
        base.OnClosed(e);
    }
}

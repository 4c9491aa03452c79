/*
 * Chart variant of the live data toolbar that adds a command to open the field mapping dialog. The
 * command sends an open message on the layout settings' messenger channel.
 */
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using ContentManager.UI.ViewModels.Charts.Messages;
using ContentManager.UI.ViewModels.LiveData;

namespace ContentManager.UI.ViewModels.Charts;

public class ToolbarViewModel : LiveData.ToolbarViewModel {
    public ToolbarViewModel(LayoutSettings settings) : base(settings, false) {
        OpenMappingCommand = new RelayCommand(OpenMapping);
    }

    public ICommand OpenMappingCommand { get; }

    public void OpenMapping() {
        Messenger.Send(new OpenMappingDialogMessage(), Settings.MessengerId);
    }
}

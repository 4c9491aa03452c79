using ContentManager.UI.LiveData;
using ContentManager.UI.Settings;
using ContentManager.UI.ViewModels;
using ZalvaTro.Download.Context;

namespace ContentManager.UI.Variables
{
    /// <summary>
    /// The variables dialog (016's) as the web sign dialogs open it, from a player context: it gets
    /// the UI settings and dialog factory DialogHelper.ShowVariablesDialog hands the same dialog.
    /// </summary>
    public class VariablesDialog : Forms.Variables.VariablesDialog
    {
        public VariablesDialog(IPlayerContext context)
            : base(new UISettings(context, new UserSettings(), MainFormControllerHost.HostedController, new ListBehaviorControlFactory()), new Wpf.DialogFactory())
        {
        }
    }
}

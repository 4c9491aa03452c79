/*
 * Lets the user edit a copy of the report options. The constructor clones the given options and
 * fills the checkboxes and the variable list from them. The OK click writes every control back
 * into that clone, which ReportOptions exposes. Variable names come from the components passed in,
 * and the ones listed in the options' Variables start checked. The group box caption counts the
 * checked variables; it is updated from ItemCheck events and after each bulk check or uncheck. Two
 * buttons set all twelve option checkboxes at once.
 */
using ContentManager.Inspector;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ContentManager.UI;

public partial class InspectorFilterDialog : Form
{
    public InspectorFilterDialog(ReportOptions reportOptions, List<Component> variableComponents)
    {
        // This must run first, because Refresh writes to controls that only exist after it.
        InitializeComponent();
        // Edits land on the clone, while the controls are filled from the passed-in options.
        ReportOptions = reportOptions.Clone();
        Refresh(reportOptions, variableComponents);
    }

    public ReportOptions ReportOptions { get; set; }

    void Refresh(ReportOptions reportOptions, List<Component> variableComponents)
    {
        behaviorInteractivityCheckBox.Checked = reportOptions.IncludeInteractivity;
        behaviorTriggersCheckBox.Checked = reportOptions.IncludeTriggers;
        behaviorRowInteractivityCheckBox.Checked = reportOptions.IncludeRowInteractivity;
        behaviorScriptsOnlyCheckBox.Checked = reportOptions.LimitBehaviorsToScriptsOnly;

        deployAskCheckBox.Checked = reportOptions.IncludeAskDeploymentBehaviors;
        deployCopyCheckBox.Checked = reportOptions.IncludeCopyDeploymentBehaviors;
        deployNetworkCheckBox.Checked = reportOptions.IncludeNetworkDeploymentBehaviors;
        deployNetworkNoCacheCheckBox.Checked = reportOptions.IncludeNetworkNoCacheDeploymentBehaviors;
        deployDownloadCheckBox.Checked = reportOptions.IncludeDownloadDeploymentBehaviors;

        conditionsCheckBox.Checked = reportOptions.IncludeConditions;
        expressionsCheckBox.Checked = reportOptions.IncludeExpressions;
        joinsCheckBox.Checked = reportOptions.IncludeJoins;

        variablesCheckedListBox.ItemCheck += variablesCheckedListBox_ItemCheck;

        foreach (var component in variableComponents)
        {
            variablesCheckedListBox.Items.Add(component.Name);
        }

        // Each list item is compared by Equals against every stored name. A name with no matching
        // item is ignored, and a repeated name just checks the same item again.
        if (reportOptions.Variables.Count > 0)
        {
            for (int i = 0; i < variablesCheckedListBox.Items.Count; i++)
            {
                foreach (var name in reportOptions.Variables)
                {
                    if (Equals(variablesCheckedListBox.Items[i], name))
                    {
                        variablesCheckedListBox.SetItemChecked(i, true);
                    }
                }
            }
        }

        // The count here reads CheckedIndices directly, so no adjustment is needed.
        FormatVariableLabel();
        variablesCheckedListBox.ItemCheck += variablesCheckedListBox_ItemCheck;
    }

    /// <summary>
    /// The button's DialogResult is OK, so the form closes after this handler has copied the
    /// controls into ReportOptions.
    /// </summary>
    private void okButton_Click(object sender, EventArgs e)
    {
        ReportOptions.IncludeInteractivity = behaviorInteractivityCheckBox.Checked;
        ReportOptions.IncludeTriggers = behaviorTriggersCheckBox.Checked;
        ReportOptions.IncludeRowInteractivity = behaviorRowInteractivityCheckBox.Checked;
        ReportOptions.LimitBehaviorsToScriptsOnly = behaviorScriptsOnlyCheckBox.Checked;

        ReportOptions.IncludeAskDeploymentBehaviors = deployAskCheckBox.Checked;
        ReportOptions.IncludeCopyDeploymentBehaviors = deployCopyCheckBox.Checked;
        ReportOptions.IncludeNetworkDeploymentBehaviors = deployNetworkCheckBox.Checked;
        ReportOptions.IncludeNetworkNoCacheDeploymentBehaviors = deployNetworkNoCacheCheckBox.Checked;
        ReportOptions.IncludeDownloadDeploymentBehaviors = deployDownloadCheckBox.Checked;

        ReportOptions.IncludeConditions = conditionsCheckBox.Checked;
        ReportOptions.IncludeExpressions = expressionsCheckBox.Checked;
        ReportOptions.IncludeJoins = joinsCheckBox.Checked;

        // A fresh list is built rather than clearing the existing one, so the list held before is
        // left as it was. Only the checked items are kept, in list order.
        ReportOptions.Variables = new List<string>();
        foreach (int checkedIndex in variablesCheckedListBox.CheckedIndices)
        {
            ReportOptions.Variables.Add(variablesCheckedListBox.Items[checkedIndex].ToString());
        }
    }

    /// <summary>
    /// ItemCheck fires before the item's state changes, so CheckedIndices still holds the old
    /// count. The +1 or -1 passed on corrects for that. For example, with 3 checked, checking a
    /// fourth gives 3 + 1 = 4. Events that leave the state unchanged are skipped, so the count does
    /// not drift.
    /// </summary>
    private void variablesCheckedListBox_ItemCheck(object sender, ItemCheckEventArgs e)
    {
        if (e.NewValue == e.CurrentValue)
        {
            return;
        }
        FormatVariableLabel(e.NewValue == CheckState.Checked ? 1 : -1);
    }

    private void FormatVariableLabel()
    {
        FormatVariableLabel(0);
    }

    /// <summary>
    /// A total of zero shows as "none" instead of "0", giving "Variables (none checked)".
    /// </summary>
    private void FormatVariableLabel(int adjustCount)
    {
        int checkedCount = variablesCheckedListBox.CheckedIndices.Count + adjustCount;
        variablesGroupBox.Text = string.Format("Variables ({0} checked)", checkedCount == 0 ? "none" : checkedCount.ToString());
    }

    private void checkAllVariablesButton_Click(object sender, EventArgs e)
    {
        UpdateAllVariableChecks(true);
    }

    private void uncheckAllVariablesButton_Click(object sender, EventArgs e)
    {
        UpdateAllVariableChecks(false);
    }

    private void UpdateAllVariableChecks(bool isChecked)
    {
        // The handler is detached for the loop, so the caption is computed once from the final
        // CheckedIndices instead of being adjusted per item.
        variablesCheckedListBox.ItemCheck -= variablesCheckedListBox_ItemCheck;
        for (int i = 0; i < variablesCheckedListBox.Items.Count; i++)
        {
            variablesCheckedListBox.SetItemChecked(i, isChecked);
        }
        FormatVariableLabel();
        variablesCheckedListBox.ItemCheck += variablesCheckedListBox_ItemCheck;
    }

    private void UpdateAllOptionChecks(bool isChecked)
    {
        behaviorInteractivityCheckBox.Checked = isChecked;
        behaviorTriggersCheckBox.Checked = isChecked;
        behaviorRowInteractivityCheckBox.Checked = isChecked;
        behaviorScriptsOnlyCheckBox.Checked = isChecked;
        deployAskCheckBox.Checked = isChecked;
        deployCopyCheckBox.Checked = isChecked;
        deployNetworkCheckBox.Checked = isChecked;
        deployNetworkNoCacheCheckBox.Checked = isChecked;
        deployDownloadCheckBox.Checked = isChecked;
        conditionsCheckBox.Checked = isChecked;
        expressionsCheckBox.Checked = isChecked;
        joinsCheckBox.Checked = isChecked;
    }

    private void selectAllOptionsButton_Click(object sender, EventArgs e)
    {
        UpdateAllOptionChecks(true);
    }

    private void deselectAllOptionsButton_Click(object sender, EventArgs e)
    {
        UpdateAllOptionChecks(false);
    }
}

using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ContentManager.Inspector;

namespace ContentManager.UI;

/// <summary>
/// Shows an inspector report: one tab for each report type, each listing the category's
/// components as a tree with the references found under them. Filter opens the
/// <see cref="InspectorFilterDialog"/>; its options rebuild the report.
/// </summary>
public class InspectorViewer : Form
{
    private readonly Report _report;
    private readonly TabControl _tabControl = new TabControl { Dock = DockStyle.Fill };

    public InspectorViewer(Report report)
    {
        _report = report;
        Text = "Inspector - " + report.Name;
        ClientSize = new Size(720, 520);
        StartPosition = FormStartPosition.CenterParent;

        var closeButton = new Button { Text = "Close", Width = 80 };
        closeButton.Click += (s, e) => Close();
        CancelButton = closeButton;
        var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
        buttons.Controls.Add(closeButton);
        if (report.IsFilterable)
        {
            var filterButton = new Button { Text = "&Filter...", Width = 80 };
            filterButton.Click += FilterButton_Click;
            buttons.Controls.Add(filterButton);
        }

        Controls.Add(_tabControl);
        Controls.Add(buttons);
        FillTabs();
    }

    private void FillTabs()
    {
        _tabControl.TabPages.Clear();
        foreach (var reportType in _report.ReportTypes)
        {
            var category = _report.Data(reportType);
            var tree = new TreeView { Dock = DockStyle.Fill };
            foreach (var component in category.Components)
            {
                var node = CreateNode(component, category.IncludeEmptyComponents);
                if (node != null)
                {
                    tree.Nodes.Add(node);
                }
            }
            if (category.ShowExpanded)
            {
                tree.ExpandAll();
            }
            var page = new TabPage(category.DisplayName);
            page.Controls.Add(tree);
            _tabControl.TabPages.Add(page);
        }
    }

    /// <summary>
    /// Returns null for a component with nothing under it unless the category shows empty ones.
    /// </summary>
    private static TreeNode CreateNode(Component component, bool includeEmpty)
    {
        var node = new TreeNode(component.Name) { Tag = component, ToolTipText = component.Description };
        foreach (var child in component.Components)
        {
            var childNode = CreateNode(child, includeEmpty);
            if (childNode != null)
            {
                node.Nodes.Add(childNode);
            }
        }
        foreach (var reference in component.References)
        {
            node.Nodes.Add(new TreeNode($"{reference.Context}: {reference.Location}") { Tag = reference, ToolTipText = reference.ContextDetails });
        }
        return node.Nodes.Count > 0 || includeEmpty ? node : null;
    }

    private void FilterButton_Click(object sender, EventArgs e)
    {
        var variableComponents = _report.Data(ReportType.VariableListing).Components.ToList();
        using (var dialog = new InspectorFilterDialog(_report.ReportOptions, variableComponents))
        {
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                _report.ReportOptions = dialog.ReportOptions;
                _report.Clear();
                FillTabs();
            }
        }
    }
}

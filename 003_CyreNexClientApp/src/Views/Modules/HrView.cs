/*
 * Builds an Avalonia user control whose whole content is one tab control, with a payroll tab
 * followed by a RepresentanteView tab.
 */
using Avalonia.Controls;

namespace CyreNex.Client.App.Views.Modules;

public sealed class HrView : UserControl
{
    /// <summary>
    /// Exposed read-only, so other code can select or add tabs on this same instance.
    /// </summary>
    public TabControl Tabs { get; } = new TabControl();

    public HrView()
    {
        Tabs.Items.Add(new TabItem
        {
            Header = "Employés et paie",
            Content = new PayrollCompleteView()
        });

        Tabs.Items.Add(new TabItem
        {
            Header = "Travailleurs autonomes",
            Content = new RepresentanteView()
        });

        Content = Tabs;
    }
}

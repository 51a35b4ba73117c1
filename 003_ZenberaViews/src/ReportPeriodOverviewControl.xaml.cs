/*
 * Three click handlers look up a navigation command on the root element's data context at runtime
 * through dynamic binding and execute it with no parameter, so any lookup failure leaves the click
 * doing nothing.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace Zenbera.Views;

/// <summary>
/// Visão global de um período/cenário. Os links de revisões, análise de
/// setas e análise de simulação executam os comandos do DataContext.
/// </summary>
public partial class ReportPeriodOverviewControl : UserControl
{
    private void RevisionsLink_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        try
        {
            // With a null DataContext, dyn is null, so cmd stays null and nothing executes.
            var dyn = RootControl.DataContext as dynamic;
            // A missing property, or a value not convertible to ICommand, throws at runtime and is
            // swallowed by the empty catch.
            ICommand? cmd = dyn?.GoToRevisionsTimelineNodeCommand;
            cmd?.Execute(null);
        }
        catch (Exception)
        {
        }
    }

    private void ArrowsAnalysisLink_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        try
        {
            var dyn = RootControl.DataContext as dynamic;
            // This is the same lookup as the revisions link, differing only in the property name
            // read.
            ICommand? cmd = dyn?.GoToArrowsAnalysisCommand;
            cmd?.Execute(null);
        }
        catch (Exception)
        {
        }
    }

    private void SimulationAnalysisLink_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        try
        {
            var dyn = RootControl.DataContext as dynamic;
            ICommand? cmd = dyn?.GoToSimulationAnalysisCommand;
            cmd?.Execute(null);
        }
        catch (Exception)
        {
        }
    }

    public ReportPeriodOverviewControl()
    {
        // This must run first so that the named elements the handlers read exist.
        InitializeComponent();
    }
}

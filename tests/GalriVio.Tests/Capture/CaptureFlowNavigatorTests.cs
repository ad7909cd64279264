/*
 * Registers four capture-flow steps with orders 0, 10, 90 and 100, navigates to "sharing", and
 * checks which route Evaluate then settles on.
 */
using GalriVio.Client.PhotoCaptureFlowLibrary.Interfaces;
using GalriVio.Client.PhotoCaptureFlowLibrary.Models;
using GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Extensions;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Tests.Capture;

public class CaptureFlowNavigatorTests
{
    [Theory]
    [InlineData("shooting sharing", "shooting")] // the lower Order wins, not the registration order
    [InlineData("disclaimer sharing", "sharing")] // a step whose check throws is passed over
    [InlineData("", "welcome")] // nothing needed: back to the first step
    public void The_flow_moves_to_the_first_needed_step_in_order(string needed, string expected)
    {
        var services = new ServiceCollection().AddPhotoCaptureFlow();
        // Steps are registered in the reverse of their Order, so the first case shows that Order
        // decides.
        foreach (var (id, order) in new[] { ("sharing", 100), ("shooting", 90), ("disclaimer", 10), ("welcome", 0) })
            services.AddCaptureFlowStep(new CaptureFlowStepInfo
            {
                Id = id, Order = order, ComponentType = typeof(object),
                IsNeeded = () => !needed.Contains(id) ? false : id == "disclaimer" ? throw new InvalidOperationException() : true,
            });
        var flow = services.BuildServiceProvider().GetRequiredService<ICaptureFlowNavigator>();

        flow.NavigateTo("sharing");
        // Evaluate runs after the flow has moved to the last step, so the empty case proves it
        // goes back to "welcome" rather than staying there.
        flow.Evaluate();

        Assert.Equal(expected, flow.CurrentRoute);
    }
}

/*
 * Converts payment and template step models into CaptureFlowStepInfo and places them ahead of the
 * host steps, keeping each source's enumeration order. Nothing is sorted or deduplicated here, so
 * callers order the steps by Order themselves.
 */
using GalriVio.Client.PaymentLibrary.Models;
using GalriVio.Client.PhotoCaptureFlowLibrary.Models;
using GalriVio.Client.TemplateManagementLibrary.Models;

namespace GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Services;

/// <summary>
/// Akış adım kaynaklarını tek listede birleştirir: önce ödeme, sonra şablon, en son host adımları.
/// </summary>
internal static class CaptureFlowStepSources
{
    public static IReadOnlyList<CaptureFlowStepInfo> Merge(
        IEnumerable<CaptureFlowStepInfo> steps,
        IEnumerable<PaymentFlowStep> paymentSteps,
        IEnumerable<TemplateFlowStep> templateSteps)
    {
        var all = paymentSteps
            .Select(p => new CaptureFlowStepInfo { Id = p.Id, Order = p.Order, ComponentType = p.ComponentType, IsNeeded = p.IsNeeded })
            .Concat(templateSteps
                .Select(t => new CaptureFlowStepInfo { Id = t.Id, Order = t.Order, ComponentType = t.ComponentType, IsNeeded = t.IsNeeded }))
            .ToList();
        // Host steps are appended after the converted list, so empty payment and template sources
        // yield just the host steps.
        all.AddRange(steps);
        return all;
    }
}

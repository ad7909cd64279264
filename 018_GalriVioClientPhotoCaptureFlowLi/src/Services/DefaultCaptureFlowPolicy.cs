/*
 * Computes the home route once, at construction, from the merged step list. All of the policy's
 * other answers are constant false.
 */
using GalriVio.Client.InAppLibrary.Interfaces;
using GalriVio.Client.PaymentLibrary.Models;
using GalriVio.Client.PhotoCaptureFlowLibrary.Interfaces;
using GalriVio.Client.PhotoCaptureFlowLibrary.Models;
using GalriVio.Client.TemplateManagementLibrary.Models;

namespace GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Services;

/// <summary>
/// CaptureFlow ana akışının varsayılan politikası — etkin adımlardan sırası en küçük olanı
/// ana rota kabul eder.
/// </summary>
public sealed class DefaultCaptureFlowPolicy : ICaptureFlowPolicy, ISharingPolicy
{
    private readonly string _firstRoute;

    public DefaultCaptureFlowPolicy(
        IEnumerable<CaptureFlowStepInfo> steps,
        IEnumerable<PaymentFlowStep> paymentSteps,
        IEnumerable<TemplateFlowStep> templateSteps)
    {
        // OrderBy is stable, so a tie goes to the step that came first in the merged list. For
        // example, a payment step and a host step both at Order 1 give the payment id. With no
        // enabled steps, FirstOrDefault yields null, which becomes string.Empty.
        _firstRoute = CaptureFlowStepSources.Merge(steps, paymentSteps, templateSteps)
            .Where(s => s.Enabled)
            .OrderBy(s => s.Order)
            .Select(s => s.Id)
            .FirstOrDefault() ?? string.Empty;
    }

    /// <summary>
    /// Home and fallback return the same cached value, so step changes after construction are not
    /// reflected.
    /// </summary>
    public string GetHomeRoute() => _firstRoute;
    public string GetFallbackRoute() => _firstRoute;
    public bool ShouldSuppressEvaluation() => false;
    public bool IsKioskStationMode => false;
    public bool PrinterEnabledByDefault => false;
}

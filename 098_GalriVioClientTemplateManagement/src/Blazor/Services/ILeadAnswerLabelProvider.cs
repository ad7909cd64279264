namespace GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Blazor.Services;

using System.Collections.Generic;

/// <summary>
/// Supplies display labels for lead form answers.
/// </summary>
public interface ILeadAnswerLabelProvider
{
    /// <summary>
    /// Callers get a read-only list and cannot change it.
    /// </summary>
    IReadOnlyList<string> GetLabels();
}

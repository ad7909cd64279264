using GalriVio.Client.TemplateManagementLibrary.Enums;

namespace GalriVio.Client.TemplateManagementLibrary.Interfaces;

/// <summary>
/// The running guest session as the template step sees it: whether a template is still to be
/// chosen, from which gallery, and the choice or cancel that answers it.
/// </summary>
public interface ITemplateSelectionSession
{
    bool IsSelectionNeeded { get; }

    TemplateSelectionKind CurrentKind { get; }

    void SelectTemplate(int templateJunctionLocalId);

    void CancelSelection();

    event EventHandler SelectionStateChanged;
}

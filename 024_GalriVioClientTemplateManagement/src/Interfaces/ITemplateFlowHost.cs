namespace GalriVio.Client.TemplateManagementLibrary.Interfaces;

/// <summary>
/// What the template step asks of the capture flow that hosts it.
/// </summary>
public interface ITemplateFlowHost
{
    void NavigateToHome();

    void PlaySelectionVoice();
}

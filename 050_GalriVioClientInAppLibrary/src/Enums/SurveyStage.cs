/*
 * Marks whether a survey is asked before or after the game.
 */
namespace GalriVio.Client.InAppLibrary.Enums
{
    public enum SurveyStage
    {
        /// <summary>Oyun öncesi.</summary>
        BeforeGame = 0,

        /// <summary>Oyun sonrası.</summary>
        AfterGame = 1
    }
}

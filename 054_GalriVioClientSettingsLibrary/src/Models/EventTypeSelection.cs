namespace GalriVio.Client.SettingsLibrary.Models;

/// <summary>
/// Event types chosen for an event (one flag per booth mode). Every public bool property counts
/// as an event type.
/// </summary>
public class EventTypeSelection
{
    public bool ClassicPhoto { get; set; }
    public bool Gif { get; set; }
    public bool GreenScreen { get; set; }
    public bool Video360 { get; set; }
    public bool AiFaceSwap { get; set; }
    public bool AiEffect { get; set; }
    public bool AiVideo { get; set; }
    public bool VideoToAiVideo { get; set; }
    public bool Mirror { get; set; }
    public bool AiBgRemoval { get; set; }
    public bool Video { get; set; }
    public bool Glambot { get; set; }
}

/*
 * Event argument payloads that carry the text for an alert and the settings for an input prompt:
 * empty titles, an "OK" cancel label and a step of 1 by default.
 */
using GalriVio.Client.InAppLibrary.Enums;

namespace GalriVio.Client.SharingLibrary.UI.MAUI.Models
{
  public class ShowAlertEventArgs : EventArgs
  {
    public string Title { get; set; } = string.Empty;

    public string Message { get; set; } = string.Empty;

    public string Cancel { get; set; } = "OK";
  }

  public class ShowInputGroupEventArgs : EventArgs
  {
    public string TitleText { get; set; } = string.Empty;

    public FormInputType InputType { get; set; }

    public int Step { get; set; } = 1;

    public int? MaxValue { get; set; }
  }
}

namespace GalriVio.Client.SmsServiceLibrary.UI.MAUI.Controls;

/// <summary>
/// Modal view that opens the Twilio console sign-in page, where the operator looks up the
/// Account SID, Auth Token and sender number to paste into the connect form.
/// </summary>
public class TwilioWebLoginView : ContentView
{
    public const string LoginUrl = "https://console.twilio.com/";

    public TwilioWebLoginView()
    {
        Content = new WebView
        {
            Source = new UrlWebViewSource { Url = LoginUrl },
            WidthRequest = 900,
            HeightRequest = 700
        };
    }
}

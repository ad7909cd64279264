// Stands in for the platform web view managers of the MAUI Blazor package (WinUIWebViewManager and the others):
// the served WebViewManager does the real work (root components, navigation, rendering, the pages' files); there
// is no native web view on this host, so navigation and the messages for the page go to whoever listens to the
// events below, and the page's messages and file requests come in through ReceiveMessage and TryGetResponse (the
// StandInWebViewServer does both for a browser).
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.FileProviders;

namespace Microsoft.AspNetCore.Components.WebView.Maui;

public sealed class StandInWebViewManager : WebViewManager
{
    public StandInWebViewManager(IServiceProvider provider, Dispatcher dispatcher, Uri appBaseUri,
        IFileProvider fileProvider, JSComponentConfigurationStore jsComponents, string hostPageRelativePath)
        : base(provider, dispatcher, appBaseUri, fileProvider, jsComponents, hostPageRelativePath)
    {
        AppBaseUri = appBaseUri;
    }

    /// <summary>Base address the pages are served under.</summary>
    public Uri AppBaseUri { get; }

    /// <summary>The address last asked for by Navigate; null before the first navigation.</summary>
    public Uri? RequestedUri { get; private set; }

    /// <summary>Raised when the manager navigates the page to an address.</summary>
    public event Action<Uri>? NavigationRequested;

    /// <summary>Raised with each message for the attached page. Only sent once a page has attached through
    /// ReceiveMessage.</summary>
    public event Action<string>? MessageSent;

    protected override void NavigateCore(Uri absoluteUri)
    {
        RequestedUri = absoluteUri;
        NavigationRequested?.Invoke(absoluteUri);
    }

    protected override void SendMessage(string message) => MessageSent?.Invoke(message);

    /// <summary>Hands a message from the page (at sourceUri) to the manager.</summary>
    public void ReceiveMessage(Uri sourceUri, string message) => MessageReceived(sourceUri, message);

    /// <summary>The response for a request from the page: the file, the framework's script, or (when
    /// allowFallbackOnHostPage) the host page for a client-side route.</summary>
    public bool TryGetResponse(string uri, bool allowFallbackOnHostPage, out int statusCode, out string statusMessage,
        out Stream content, out IDictionary<string, string> headers) =>
        TryGetResponseContent(uri, allowFallbackOnHostPage, out statusCode, out statusMessage, out content, out headers);
}

// Stands in for the native web view that the MAUI Blazor package's handler shows the pages in (WebView2 on
// Windows): this host has no browser engine, so each BlazorWebView's pages are served to a browser on loopback, one
// address a web view. HTTP answers with the manager's files (the host page for a client-side route); the host page
// gets the script that gives it window.external.sendMessage/receiveMessage, as the package's Windows manager adds
// one to WebView2, here over a WebSocket that carries the manager's messages both ways, and Blazor.start() where it
// asks not to autostart. The page that connects last is the attached one (a reload attaches again).
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading.Channels;

namespace Microsoft.AspNetCore.Components.WebView.Maui;

internal sealed class StandInWebViewServer : IDisposable
{
    /// <summary>The setting: the first port tried. Each web view takes the lowest free port from it upward, so the
    /// page that replaces another in the window takes its address.</summary>
    internal const string PortVariable = "STUB_WEBVIEW_PORT";
    private const int DefaultPort = 5280;
    private const string SocketPath = "/_framework/stand-in-webview";
    // Sent to a page when another one attaches in its place; that page does not reload.
    private const WebSocketCloseStatus Replaced = (WebSocketCloseStatus)4000;

    private const string BridgeScript = """
        <script>
        (() => {
          const socket = new WebSocket(`ws://${location.host}/_framework/stand-in-webview`);
          const waiting = [], receivers = [];
          socket.onopen = () => waiting.splice(0).forEach(message => socket.send(message));
          socket.onmessage = e => receivers.forEach(receive => receive(e.data));
          // The web view left the window or the program ended: once the address answers again, show what it serves.
          socket.onclose = e => {
            if (e.code === 4000) return;
            const retry = () => fetch(location.href, { cache: 'no-store' }).then(() => location.reload(), () => setTimeout(retry, 1000));
            setTimeout(retry, 500);
          };
          window.external = {
            sendMessage: message => socket.readyState === WebSocket.OPEN ? socket.send(message) : waiting.push(message),
            receiveMessage: receive => receivers.push(receive),
          };
        })();
        </script>
        """;

    private readonly HttpListener _listener = null!;
    private StandInWebViewManager _manager = null!;
    private PageSocket? _page;

    public StandInWebViewServer()
    {
        int first = int.TryParse(Environment.GetEnvironmentVariable(PortVariable), out int port) ? port : DefaultPort;
        for (port = first; _listener is null; port++)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            try
            {
                listener.Start();
                _listener = listener;
                BaseUri = new Uri($"http://127.0.0.1:{port}/");
            }
            catch (HttpListenerException) when (port < first + 100)
            {
                listener.Close();
            }
        }
    }

    /// <summary>The address the pages are served at.</summary>
    public Uri BaseUri { get; } = null!;

    /// <summary>Serves the manager's pages until disposed.</summary>
    public void Serve(StandInWebViewManager manager)
    {
        _manager = manager;
        manager.MessageSent += message => Volatile.Read(ref _page)?.Send(message);
        // On the thread pool: the caller's UI thread may wait for a page's close (Dispose).
        _ = Task.Run(AcceptAsync);
    }

    private async Task AcceptAsync()
    {
        while (true)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch (Exception e) when (e is HttpListenerException or ObjectDisposedException or InvalidOperationException)
            {
                return;
            }
            _ = context.Request.IsWebSocketRequest && context.Request.Url!.AbsolutePath == SocketPath
                ? AttachPageAsync(context)
                : AnswerAsync(context);
        }
    }

    private async Task AnswerAsync(HttpListenerContext context)
    {
        var response = context.Response;
        try
        {
            // As on the package's platforms the query is no part of a file's path, and a path with no file
            // extension is a client-side route, answered with the host page.
            string path = context.Request.Url!.AbsolutePath;
            if (!_manager.TryGetResponse(new Uri(BaseUri, path).ToString(), !Path.HasExtension(path),
                    out int status, out string statusMessage, out var content, out var headers))
            {
                response.StatusCode = 404;
                return;
            }
            response.StatusCode = status;
            response.StatusDescription = statusMessage;
            foreach (var (name, value) in headers)
            {
                if (name == "Content-Type") response.ContentType = value;
                else if (name != "Content-Length") response.Headers[name] = value;
            }
            await using (content)
            {
                if (response.ContentType?.StartsWith("text/html") != true)
                {
                    await content.CopyToAsync(response.OutputStream);
                    return;
                }
                string page = await new StreamReader(content).ReadToEndAsync();
                if (page.Contains("_framework/blazor.webview.js"))
                    page = AddBridge(page);
                await response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(page));
            }
        }
        catch (Exception e) when (e is HttpListenerException or IOException or ObjectDisposedException)
        {
            // The browser went away.
        }
        finally
        {
            try { response.Close(); }
            catch (Exception e) when (e is HttpListenerException or IOException or ObjectDisposedException) { }
        }
    }

    // The bridge goes before the page's own scripts; Blazor.start() after them, where the page asks for it.
    private static string AddBridge(string page)
    {
        int head = page.IndexOf("</head>", StringComparison.OrdinalIgnoreCase);
        page = page.Insert(head < 0 ? 0 : head, BridgeScript);
        if (!page.Contains("autostart=\"false\""))
            return page;
        int body = page.LastIndexOf("</body>", StringComparison.OrdinalIgnoreCase);
        return page.Insert(body < 0 ? page.Length : body, "<script>Blazor.start();</script>\n");
    }

    private async Task AttachPageAsync(HttpListenerContext context)
    {
        WebSocket socket;
        try { socket = (await context.AcceptWebSocketAsync(subProtocol: null)).WebSocket; }
        catch (Exception e) when (e is WebSocketException or HttpListenerException or IOException) { return; }

        var page = new PageSocket(socket);
        Interlocked.Exchange(ref _page, page)?.Close(Replaced);
        var buffer = new byte[16 * 1024];
        var message = new MemoryStream();
        try
        {
            while (Volatile.Read(ref _page) == page)
            {
                var result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                if (result.MessageType == WebSocketMessageType.Close)
                    break;
                message.Write(buffer, 0, result.Count);
                if (!result.EndOfMessage)
                    continue;
                if (Volatile.Read(ref _page) == page)
                    _manager.ReceiveMessage(BaseUri, Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length));
                message.SetLength(0);
            }
        }
        catch (Exception e) when (e is WebSocketException or IOException or ObjectDisposedException)
        {
            // The browser went away.
        }
        Interlocked.CompareExchange(ref _page, null, page);
        page.Close(WebSocketCloseStatus.NormalClosure);
        await page.Sending;
        socket.Dispose();
        page.Ended.TrySetResult();
    }

    /// <summary>Stops serving: the attached page is told so, then the port is free again (stopping the listener
    /// ends its connections, so the page's close goes out first).</summary>
    public void Dispose()
    {
        if (Interlocked.Exchange(ref _page, null) is { } page)
        {
            page.Close(WebSocketCloseStatus.NormalClosure);
            page.Ended.Task.Wait(TimeSpan.FromSeconds(1));
        }
        _listener.Close();
    }

    // One page's socket: its sends go one at a time, in the order the manager made them, then the close.
    private sealed class PageSocket
    {
        private readonly WebSocket _socket;
        private readonly Channel<string> _messages = Channel.CreateUnbounded<string>(new UnboundedChannelOptions { SingleReader = true });
        private int _closeStatus;

        public PageSocket(WebSocket socket)
        {
            _socket = socket;
            Sending = SendAllAsync();
        }

        /// <summary>Ends once the close has gone out (or the browser went away).</summary>
        public Task Sending { get; }

        /// <summary>Set once both sides have closed.</summary>
        public TaskCompletionSource Ended { get; } = new();

        public void Send(string message) => _messages.Writer.TryWrite(message);

        public void Close(WebSocketCloseStatus status)
        {
            // The first close decides the status.
            Interlocked.CompareExchange(ref _closeStatus, (int)status, 0);
            _messages.Writer.TryComplete();
        }

        private async Task SendAllAsync()
        {
            try
            {
                await foreach (string message in _messages.Reader.ReadAllAsync())
                    await _socket.SendAsync(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text, true, CancellationToken.None);
                await _socket.CloseOutputAsync((WebSocketCloseStatus)_closeStatus, null, CancellationToken.None);
            }
            catch (Exception e) when (e is WebSocketException or IOException or ObjectDisposedException or InvalidOperationException)
            {
                // The browser went away.
            }
        }
    }
}

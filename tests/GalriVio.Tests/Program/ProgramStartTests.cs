/*
 * Starts the built program as its own dotnet process and reads its standard output until it logs
 * App OnStart and the sign-in web view's address. It then fetches the host page over HTTP,
 * attaches to the page over a WebSocket and waits for the first render batch. Finally it sends
 * SIGINT and expects the program to exit with code 0 and no exception in its output. Environment
 * variables point the robot at loopback and give the web view a free port.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;

namespace GalriVio.Tests.Program;

public class ProgramStartTests
{
    /// <summary>
    /// The program as the README starts it: it comes up to its App and first window, serves the sign-in
    /// page's web view on loopback (the host page, and a render over the page's WebSocket once a page
    /// attaches as blazor.webview.js does), keeps running, and ends with code 0 when it is told to close.
    /// </summary>
    [Fact]
    public async Task The_program_reaches_its_app_and_window_serves_the_sign_in_page_and_closes_cleanly()
    {
        // The program's DLL is found by swapping the test project's folder in the test's base
        // directory for the program's build folder. Both must therefore share the same layout
        // below that point.
        string program = Path.Combine(AppContext.BaseDirectory.Replace(Path.Combine("tests", "GalriVio.Tests"), "094_Microsoft"), "GalriVio.PhotoBoothPro.dll");
        string workDir = Directory.CreateTempSubdirectory().FullName;
        var start = new ProcessStartInfo("dotnet", [program]) { WorkingDirectory = workDir, RedirectStandardOutput = true };
        start.Environment["GALRIVIO_ROBOT_IP_ADDRESS"] = "127.0.0.1";
        // Binding port 0 lets the OS pick a free loopback port. The listener is stopped again so
        // the program can bind that port itself.
        var freePort = new TcpListener(IPAddress.Loopback, 0);
        freePort.Start();
        start.Environment["STUB_WEBVIEW_PORT"] = ((IPEndPoint)freePort.LocalEndpoint).Port.ToString();
        freePort.Stop();
        using var process = Process.Start(start)!;
        try
        {
            await StartServeAndCloseAsync(process);
        }
        finally
        {
            // The process is killed only if it is still running, so a failed assertion never
            // leaves it behind.
            if (!process.HasExited) process.Kill();
        }
    }

    private static async Task StartServeAndCloseAsync(Process process)
    {
        var output = new List<string>();
        string? address = null;
        var started = new TaskCompletionSource<bool>();
        // Read to the end, so the program never waits on a full pipe.
        var reading = Task.Run(() =>
        {
            bool onStart = false;
            string? line;
            while ((line = process.StandardOutput.ReadLine()) != null)
            {
                lock (output) output.Add(line);
                // onStart stays true once it has been seen, because the two markers come on
                // different lines.
                onStart |= line.Contains("App OnStart");
                if (line.StartsWith("[WEBVIEW] AuthShell (LoginPage) open: "))
                    address = line["[WEBVIEW] AuthShell (LoginPage) open: ".Length..];
                // Completing more than once is harmless with TrySetResult. If the output ends
                // before both markers, false is set after the loop.
                if (onStart && address != null) started.TrySetResult(true);
            }
            started.TrySetResult(false);
        });
        // reached is true only if started completes within 90 seconds and with true. output is
        // locked because the reader task may still be adding lines.
        bool reached = await Task.WhenAny(started.Task, Task.Delay(TimeSpan.FromSeconds(90))) == started.Task && started.Task.Result;
        lock (output) Assert.True(reached, "the program did not reach App OnStart and open the sign-in page's web view:\n" + string.Join('\n', output));

        using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        string hostPage = await http.GetStringAsync(address);
        Assert.Contains("<div id=\"app\">", hostPage);
        Assert.Contains("window.external", hostPage);
        Assert.Contains("_framework/blazor.webview.js", hostPage);

        using var page = new ClientWebSocket();
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(60));
        await page.ConnectAsync(new Uri(address!.Replace("http://", "ws://") + "_framework/stand-in-webview"), timeout.Token);
        // The attach message follows blazor.webview.js and carries the address twice. Only after
        // it does the program start rendering.
        await page.SendAsync(Encoding.UTF8.GetBytes($"__bwv:[\"AttachPage\",\"{address}\",\"{address}\"]"), WebSocketMessageType.Text, true, timeout.Token);
        // The buffer is 1 MiB. A longer message arrives in parts, and only its first part is
        // checked for the prefix.
        var buffer = new byte[1 << 20];
        string message;
        do
        {
            // Messages before the first RenderBatch are skipped. A non-text frame fails the test,
            // and the 60-second token ends the wait.
            var received = await page.ReceiveAsync(buffer, timeout.Token);
            Assert.Equal(WebSocketMessageType.Text, received.MessageType);
            message = Encoding.UTF8.GetString(buffer, 0, received.Count);
        }
        while (!message.StartsWith("__bwv:[\"RenderBatch\""));

        // SIGINT is sent through the kill command, as Ctrl+C in a terminal would, so this step
        // needs kill to be present.
        Process.Start("kill", ["-INT", process.Id.ToString()])!.WaitForExit();
        Assert.True(process.WaitForExit(30_000), "the program did not close");
        // The reader ends once the process closes its output, so the list is complete before the
        // exception check.
        await reading;
        Assert.Equal(0, process.ExitCode);
        Assert.DoesNotContain(output, line => line.Contains("Exception"));
    }
}

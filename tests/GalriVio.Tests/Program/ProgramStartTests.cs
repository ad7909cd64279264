using System.Diagnostics;

namespace GalriVio.Tests.Program;

public class ProgramStartTests
{
    /// <summary>
    /// The program as the README starts it: it comes up to its App and first window, keeps running,
    /// and ends with code 0 when it is told to close.
    /// </summary>
    [Fact]
    public async Task The_program_reaches_its_app_and_window_and_closes_cleanly()
    {
        string program = Path.Combine(AppContext.BaseDirectory.Replace(Path.Combine("tests", "GalriVio.Tests"), "094_Microsoft"), "GalriVio.PhotoBoothPro.dll");
        string workDir = Directory.CreateTempSubdirectory().FullName;
        var start = new ProcessStartInfo("dotnet", [program]) { WorkingDirectory = workDir, RedirectStandardOutput = true };
        start.Environment["GALRIVIO_ROBOT_IP_ADDRESS"] = "127.0.0.1";
        using var process = Process.Start(start)!;
        var output = new List<string>();
        var started = Task.Run(() =>
        {
            string? line;
            while ((line = process.StandardOutput.ReadLine()) != null)
            {
                output.Add(line);
                if (line.Contains("App OnStart")) return true;
            }
            return false;
        });
        bool reached = await Task.WhenAny(started, Task.Delay(TimeSpan.FromSeconds(90))) == started && started.Result;
        if (!reached) process.Kill();
        Assert.True(reached, "the program did not reach App OnStart:\n" + string.Join('\n', output));

        Process.Start("kill", ["-INT", process.Id.ToString()])!.WaitForExit();
        Assert.True(process.WaitForExit(30_000), "the program did not close");
        Assert.Equal(0, process.ExitCode);
        Assert.DoesNotContain(output, line => line.Contains("Exception"));
    }
}

using System.Diagnostics;
using System.Net.Sockets;

namespace Calriro.Tests.App;

/// <summary>Starts the stand-ins in stubs/ for a test and stops them after it.</summary>
internal sealed class StandIns : IDisposable
{
    public static readonly string Stubs = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs"));
    private readonly Process _process;

    private StandIns(string file, string arguments)
    {
        _process = Process.Start(new ProcessStartInfo(file, arguments)
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        })!;
    }

    public int Id => _process.Id;

    /// <summary>The update server stand-in, serving <paramref name="version"/> as version.txt on 127.0.0.1:8765.</summary>
    public static StandIns UpdateServer(string version)
    {
        var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "calriro-update-" + Guid.NewGuid().ToString("N"))).FullName;
        File.WriteAllText(Path.Combine(folder, "version.txt"), version);
        var server = new StandIns("python3", $"-m http.server 8765 --bind 127.0.0.1 --directory {folder}");
        Ui.Until(() =>
        {
            try { using var client = new TcpClient("127.0.0.1", 8765); return true; }
            catch (SocketException) { return false; }
        }, what: "the update server");
        return server;
    }

    /// <summary>
    /// The board stand-in on /dev/ttyUSB7, started with <paramref name="options"/> (--v6, --model).
    /// The test run needs the pty shim preloaded (README), or Mono cannot open the port.
    /// </summary>
    public static StandIns Board(string options = "")
    {
        var board = new StandIns("python3", $"{Path.Combine(Stubs, "board", "board.py")} --link /dev/ttyUSB7 {options}");
        Assert.StartsWith("board ready", board._process.StandardOutput.ReadLine());
        return board;
    }

    /// <summary>Makes the board act as a newly plugged one.</summary>
    public void Plug() => Process.Start("kill", $"-USR1 {_process.Id}")!.WaitForExit();

    /// <summary>Makes the board stop answering, as one pulled out during a transfer.</summary>
    public void Pause() => Process.Start("kill", $"-STOP {_process.Id}")!.WaitForExit();

    public void Dispose()
    {
        if (!_process.HasExited) _process.Kill();
        _process.WaitForExit();
        _process.Dispose();
    }
}

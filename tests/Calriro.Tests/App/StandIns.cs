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

    public void Dispose()
    {
        if (!_process.HasExited) _process.Kill();
        _process.WaitForExit();
        _process.Dispose();
    }
}

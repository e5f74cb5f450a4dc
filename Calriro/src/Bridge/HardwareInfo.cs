namespace Calriro.Bridge;

/// <summary>
/// The board's identify reply (ReadHardwareInfo): 0x88 0x03, then the port count (2), the flash
/// size in KB (3), the read lock (4), the most groups (5), the software compatibility as major and
/// minor digits (6, 82 is 8.2), the hardware version (7), the firmware version major and minor
/// (8-9) and the row-delay flag (10). A reply that goes on carries the program's size in bytes,
/// big-endian (11-12).
/// </summary>
public sealed class HardwareInfo
{
    private const int MinimumLength = 11;
    private const int ProgramSizeLength = 13;

    public int ChannelMax { get; private init; }

    public int FlashSize { get; private init; }

    public bool Locked { get; private init; }

    public int GroupMax { get; private init; }

    public string SoftwareCompatible { get; private init; } = string.Empty;

    public int HardwareVersion { get; private init; }

    public string FirmwareVersion { get; private init; } = string.Empty;

    public bool SupportsRowDelay { get; private init; }

    public bool ReportsProgramSize { get; private init; }

    public int ProgramBytes { get; private init; }

    /// <summary>Null when the reply is too short to hold the fields.</summary>
    public static HardwareInfo? Parse(byte[] reply)
    {
        if (reply.Length < MinimumLength) return null;
        var sized = reply.Length >= ProgramSizeLength;
        return new HardwareInfo
        {
            ChannelMax = reply[2],
            FlashSize = reply[3],
            Locked = reply[4] != 0,
            GroupMax = reply[5],
            SoftwareCompatible = $"{reply[6] / 10}.{reply[6] % 10}",
            HardwareVersion = reply[7],
            FirmwareVersion = $"{reply[8]}.{reply[9]}",
            SupportsRowDelay = reply[10] != 0,
            ReportsProgramSize = sized,
            ProgramBytes = sized ? reply[11] * 256 + reply[12] : 0,
        };
    }
}

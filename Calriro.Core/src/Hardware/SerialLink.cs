using System.IO.Ports;
using System.Runtime.Versioning;
using Calriro.Core.Protocol;

namespace Calriro.Core.Hardware;

/// <summary>
/// Kênh nối tiếp 115200 tới mạch LED. Mỗi lệnh là 136 byte; dò cổng bằng
/// cách gửi StartSendData và xem mạch có trả lời đúng byte bắt tay không.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class SerialLink : IDisposable
{
    /// <summary>
    /// The board only answers at this rate; the probe and frame streaming rely on it.
    /// </summary>
    public const int BaudRate = 115200;
    /// <summary>
    /// Every command frame is this long; the V6.0 handshake is built one byte shorter.
    /// </summary>
    public const int CommandSize = 136;

    /// <summary>
    /// The per-port probe wait; a silent port costs about this long plus the settle delay.
    /// </summary>
    private const int ProbeTimeoutMs = 50;
    private const int PollIntervalMs = 10;
    private const int ReplySettleMs = 30;
    /// <summary>
    /// Sized so a full burst of replies fits in the driver buffer between polls.
    /// </summary>
    private const int ReadBufferBytes = 65536;

    /// <summary>
    /// Mono never raises SerialPort.DataReceived, so there the link polls for incoming bytes
    /// itself while the port is open.
    /// </summary>
    private static readonly bool s_pollForData = Type.GetType("Mono.Runtime") is not null;

    private readonly SerialPort _port;
    private int _openCount;

    public SerialLink()
    {
        _port = new SerialPort
        {
            BaudRate = BaudRate,
            ReadTimeout = 150,
            WriteTimeout = 150,
            ReadBufferSize = ReadBufferBytes,
        };

        // Re-raised with this link as sender so subscribers never touch the SerialPort. The
        // handler runs on the serial driver's thread, not the UI thread.
        _port.DataReceived += (_, _) => DataReceived?.Invoke(this, EventArgs.Empty);
    }

    public event EventHandler? DataReceived;

    public bool IsOpen => _port.IsOpen;
    public string PortName => _port.PortName;
    /// <summary>
    /// Returns 0 on a closed port instead of throwing, so the polling loops can keep calling it.
    /// </summary>
    public int BytesToRead => _port.IsOpen ? _port.BytesToRead : 0;

    /// <summary>Byte bắt tay của lệnh đang chờ đáp lại.</summary>
    public byte Handshake { get; private set; }

    public static string[] GetPortNames() => SerialPort.GetPortNames();

    public bool TryOpen(string portName)
    {
        // A link holds one port at a time; any earlier port is released before switching names.
        Close();
        try
        {
            _port.PortName = portName;
            _port.Open();
            StartPolling();
            return true;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException
                                       or ArgumentException or InvalidOperationException)
        {
            // Cổng vắng mặt, bị chiếm dụng, hoặc kéo rút giữa chừng
            return false;
        }
    }

    /// <summary>
    /// Raises DataReceived from a background thread while bytes wait, as the driver's thread
    /// would. Each open gets its own poller, which ends when the port closes or opens again.
    /// </summary>
    private void StartPolling()
    {
        if (!s_pollForData)
        {
            return;
        }
        var generation = ++_openCount;
        new Thread(() =>
        {
            while (generation == _openCount && _port.IsOpen)
            {
                try
                {
                    if (_port.BytesToRead > 0)
                    {
                        DataReceived?.Invoke(this, EventArgs.Empty);
                    }
                }
                catch (Exception e) when (e is IOException or InvalidOperationException)
                {
                    // Kéo rút giữa chừng; vòng lặp dừng khi cổng đóng
                }
                Thread.Sleep(PollIntervalMs);
            }
        }) { IsBackground = true }.Start();
    }

    public void Close()
    {
        if (!_port.IsOpen)
        {
            return;
        }

        try
        {
            // Pending bytes are dropped so the next port, or a reopened one, does not see stale
            // replies.
            _port.DiscardInBuffer();
            _port.DiscardOutBuffer();
            _port.Close();
        }
        catch (IOException)
        {
            // Kéo rút giữa chừng; không còn gì để đóng
        }
    }

    public void Write(byte[] data)
    {
        if (_port.IsOpen)
        {
            _port.Write(data, 0, data.Length);
        }
    }

    public byte[] ReadAvailable()
    {
        try
        {
            // The count is taken once; bytes arriving after this are left for the next call.
            var count = BytesToRead;
            if (count == 0)
            {
                return [];
            }
            var buffer = new byte[count];
            var read = _port.Read(buffer, 0, count);
            // Read may return fewer bytes than requested, so the array is trimmed to what actually
            // arrived.
            return read == count ? buffer : buffer.AsSpan(0, read).ToArray();
        }
        catch (Exception e) when (e is IOException or InvalidOperationException or TimeoutException)
        {
            return [];
        }
    }

    public void DiscardInput()
    {
        if (_port.IsOpen)
        {
            _port.DiscardInBuffer();
        }
    }

    /// <summary>
    /// Gửi lệnh và ghi nhớ byte bắt tay mà mạch phải đáp lại.
    /// </summary>
    public void SendCommand(DeviceCommand command)
    {
        var data = BuildCommand(command, out var handshake);
        // The expected reply is recorded even when the port is closed, so Handshake always matches
        // the most recent command.
        Handshake = handshake;
        if (!_port.IsOpen)
        {
            return;
        }

        try
        {
            Write(data);
        }
        catch (Exception e) when (e is IOException or InvalidOperationException or TimeoutException)
        {
            // Cổng bị kéo rút giữa chừng.
        }
    }

    /// <summary>
    /// Dựng một lệnh 136 byte ngẫu nhiên. Byte bắt tay là byte[10] XOR với
    /// byte nằm ở vị trí byte[10].
    /// </summary>
    internal static byte[] BuildCommand(DeviceCommand command, out byte handshake)
    {
        var data = new byte[CommandSize];
        Random.Shared.NextBytes(data);
        // The index stays within 5..129. It is always past the header bytes 0..2 overwritten below
        // and inside the 136-byte frame, so the handshake survives the header writes.
        data[10] = (byte)Random.Shared.Next(5, 130);
        data[11] = (byte)Random.Shared.Next(5, 120);
        // Worked example: data[10] = 20 and data[20] = 0x3C give 0x3C ^ 0x14 = 0x28.
        handshake = (byte)(data[data[10]] ^ data[10]);
        // The header is written after the handshake is taken, which is safe only because the
        // indexed byte is never 0..2.
        data[0] = 170;
        data[1] = (byte)command;
        data[2] = 0;
        return data;
    }

    // ---- Dò cổng và giao tiếp có nghĩa ----

    /// <summary>
    /// Dò mạch: mở lần lượt từng COM, gửi StartSendData, nếu mạch trả lời byte
    /// bắt tay đáp lại thì dừng và giữ cổng đó. True khi tìm ra.
    /// </summary>
    public async Task<bool> FindDeviceAsync(CancellationToken cancellationToken = default)
    {
        foreach (var portName in GetPortNames())
        {
            if (!TryOpen(portName))
            {
                continue;
            }
            SendCommand(DeviceCommand.StartSendData);
            // If no port answers, the loop ends with the last port that opened; the Close below
            // releases it.
            var reply = await ReadReplyAsync(ProbeTimeoutMs, cancellationToken).ConfigureAwait(false);
            if (reply.Length > 0 && reply[0] == Handshake)
            {
                // The port stays open on success, so later commands go to the board that was
                // found.
                return true;
            }
        }
        Close();
        return false;
    }

    /// <summary>Chờ có byte tới rồi nghỉ một nhịp cho cụm trả lời dồn đủ rồi đọc.</summary>
    private async Task<byte[]> ReadReplyAsync(int timeoutMs, CancellationToken cancellationToken)
    {
        // With a 50 ms timeout and 10 ms polls there are at most five checks. The first byte seen
        // adds another 30 ms before reading.
        var waited = 0;
        while (waited < timeoutMs)
        {
            await Task.Delay(PollIntervalMs, cancellationToken).ConfigureAwait(false);
            if (BytesToRead > 0)
            {
                // The settle pause lets the rest of a multi-byte reply arrive, so reply[0] is the
                // first byte and not a fragment.
                await Task.Delay(ReplySettleMs, cancellationToken).ConfigureAwait(false);
                return ReadAvailable();
            }
            waited += PollIntervalMs;
        }
        return [];
    }

    /// <summary>
    /// Gom luồng dữ liệu đến đủ <paramref name="expected"/> byte; im lặng quá
    /// <paramref name="idleTimeoutMs"/> là dừng.
    /// </summary>
    public async Task<byte[]> ReadStreamAsync(
        int expected,
        int idleTimeoutMs = 500,
        IProgress<int>? progress = null,
        CancellationToken cancellationToken = default)
    {
        // When expected is zero or negative the loop never runs and an empty array comes back; the
        // capacity is only a hint.
        using var received = new MemoryStream(expected > 0 ? expected : ReadBufferBytes);
        var idle = 0;
        // The idle counter measures silence since the last chunk, not total time, so a slow but
        // steady stream never times out.
        while (received.Length < expected && idle < idleTimeoutMs)
        {
            var chunk = ReadAvailable();
            if (chunk.Length == 0)
            {
                await Task.Delay(PollIntervalMs, cancellationToken).ConfigureAwait(false);
                idle += PollIntervalMs;
                continue;
            }
            received.Write(chunk, 0, chunk.Length);
            // Any data resets the silence window.
            idle = 0;
            progress?.Report((int)received.Length);
        }
        return received.ToArray();
    }

    /// <summary>
    /// Gửi lệnh rồi chờ mạch phản hồi <paramref name="waitMs"/> trước khi đọc.
    /// </summary>
    public async Task<byte[]> QueryAsync(
        DeviceCommand command,
        int waitMs = 50,
        CancellationToken cancellationToken = default)
    {
        SendCommand(command);
        // Replies arriving later than waitMs stay buffered and are returned by the next read.
        await Task.Delay(waitMs, cancellationToken).ConfigureAwait(false);
        return ReadAvailable();
    }

    public void Dispose()
    {
        Close();
        _port.Dispose();
    }
}

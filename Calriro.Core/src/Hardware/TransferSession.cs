using System.Runtime.Versioning;
using System.Threading;
using Calriro.Core.Protocol;

namespace Calriro.Core.Hardware;

/// <summary>
/// Dò cổng và đẩy dữ liệu. Dò bằng cách gửi StartSendData rồi xem ai trả lời
/// byte bắt tay đó.
///
/// Gửi-chờ-ack từng frame; timer AckTimeout báo lỗi khi mạch không đáp kịp.
/// Phản hồi được xử lý trên SynchronizationContext của phiên.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class TransferSession : IDisposable
{
    /// <summary>
    /// Every probe step, StartSendData, the retry and the V6.0 handshake, waits this long per port.
    /// </summary>
    private const int HandshakeWaitMs = 150;
    private const int V6ProbeWaitMs = 150;
    private const int PollIntervalMs = 10;
    private const int ResponseSettleMs = 50;
    /// <summary>
    /// When no handshake reply arrives within this time after the last one, the transfer is treated
    /// as stalled.
    /// </summary>
    private const int AckTimeoutMs = 500;

    private readonly TransferPackage _package;
    private readonly SerialLink _link;
    private readonly SynchronizationContext _context;
    private readonly Timer _ackTimer;

    /// <summary>
    /// These flags are set on the serial driver thread and polled by WaitForResponseAsync on the
    /// session's context, so they are volatile.
    /// </summary>
    private volatile bool _gotResponse;
    private volatile bool _plugRequestSeen;
    private int _frameIndex;
    private bool _disposed;

    public TransferSession(TransferPackage package, SerialLink link, SynchronizationContext? context = null)
    {
        _package = package;
        _link = link;
        // With no context given and none current, posts go to the thread pool, so the handlers
        // would run off the UI thread.
        _context = context ?? SynchronizationContext.Current ?? new SynchronizationContext();
        // The timer fires on a pool thread; posting keeps OnAckTimeout on the same context as
        // HandleResponse, so the frame index is not touched from two threads.
        _ackTimer = new Timer(state => _context.Post(_ => OnAckTimeout(), null));
        _link.DataReceived += OnLinkDataReceived;
    }

    public HardwareMode Mode { get; private set; }
    public bool Succeeded { get; private set; }

    /// <summary>Tự đẩy lại sau mỗi chu kỳ; mỗi chu kỳ báo <see cref="AutoCompleted"/>.</summary>
    public bool AutoRepeat { get; set; }

    public int AutoCount { get; set; }

    /// <summary>
    /// Hỏi người dùng trước khi chuyển sang chế độ V6.0; trả true thì chuyển.
    /// </summary>
    public Func<bool>? ConfirmV6 { get; set; }

    /// <summary>Bắt đầu một lần dò.</summary>
    public event Action? SearchStarted;

    /// <summary>Dừng hay hoàn tất đều báo — nút Dò phải đòi lại sau mỗi lần.</summary>
    public event Action? SearchEnded;

    /// <summary>Các cổng ghi nhận được.</summary>
    public event Action<string[]>? PortsListed;

    /// <summary>Cổng đang được dùng.</summary>
    public event Action<string>? PortChanged;

    public event Action<int, int>? Progress;
    public event Action<HardwareMode>? Completed;

    /// <summary>Chu kỳ tự động xong; đếm tăng dần.</summary>
    public event Action<int>? AutoCompleted;

    /// <summary>
    /// Mở cổng chọn tay rồi gửi StartSendData; ở chế độ V6.0 thì thử lần lượt các cổng.
    /// </summary>
    public async Task StartManualAsync(string portName)
    {
        _frameIndex = 0;
        // Progress is reset to the frame count of the current mode before any port is touched.
        Progress?.Invoke(0, _package.For(Mode).Count);
        if (Mode == HardwareMode.V60)
        {
            // V6.0 boards ignore StartSendData, so every port is tried with the V6.0 handshake and
            // the first one that answers is kept open. The portName argument is not used in this
            // mode.
            var handshake = BuildV6Handshake();
            foreach (var name in SerialLink.GetPortNames())
            {
                if (!_link.TryOpen(name))
                {
                    continue;
                }
                TryWrite(handshake);
                if (await WaitForResponseAsync(HandshakeWaitMs))
                {
                    return;
                }
            }
            return;
        }

        // Outside V6.0 the chosen port replaces any open one. An empty name leaves the link
        // closed.
        _link.Close();
        if (string.IsNullOrEmpty(portName))
        {
            return;
        }
        if (!_link.TryOpen(portName))
        {
            Message?.Invoke("Không mở được cổng COM");
            return;
        }
        _link.SendCommand(DeviceCommand.StartSendData);
        // The transfer itself continues in HandleResponse once the board echoes the handshake.
        Succeeded = false;
    }

    /// <summary>Hết thời gian chờ mà chưa gửi xong.</summary>
    public event Action? Failed;

    public event Action<string>? Message;

    /// <summary>
    /// Chạy một lần dò và bao <see cref="SearchStarted"/>/<see cref="SearchEnded"/>
    /// quanh nó.
    /// </summary>
    public async Task SearchAsync()
    {
        SearchStarted?.Invoke();
        try
        {
            // SearchEnded is raised even when the search throws, so the UI can always re-enable
            // its search button.
            await SearchCoreAsync();
        }
        finally
        {
            SearchEnded?.Invoke();
        }
    }

    /// <summary>
    /// Chạy một lần dò: gửi StartSendData lần lượt từng cổng và chờ từng ấy.
    /// </summary>
    private async Task SearchCoreAsync()
    {
        _frameIndex = 0;
        var ports = SerialLink.GetPortNames();
        PortsListed?.Invoke(ports);
        Succeeded = false;
        // Progress starts against the V8.0 frame count; it is switched to V6.0 only after
        // confirmation below.
        Progress?.Invoke(0, _package.V80.Count);
        var v6Handshake = BuildV6Handshake();

        // Cổng không mở được bị loại khỏi danh sách.
        var unusable = new List<string>();
        foreach (var port in ports)
        {
            if (!_link.TryOpen(port))
            {
                unusable.Add(port);
                continue;
            }
            _link.SendCommand(DeviceCommand.StartSendData);
            var responded = await WaitForResponseAsync(HandshakeWaitMs);
            // A reply made up only of the 88 AA AA packet does not count as a response, so one
            // more StartSendData is tried before moving on.
            if (!responded && _plugRequestSeen)
            {
                // Chỉ nhận được gói 88 AA AA; gửi lại một lần.
                _link.SendCommand(DeviceCommand.StartSendData);
                responded = await WaitForResponseAsync(HandshakeWaitMs);
            }
            if (responded)
            {
                ListUsablePorts(ports, unusable);
                PortChanged?.Invoke(port);
                return;
            }
            // Mạch V6.0 không trả lời StartSendData; thử bằng lệnh bắt tay riêng của nó.
            TryWrite(v6Handshake);
            if (await WaitForResponseAsync(HandshakeWaitMs))
            {
                // A V6.0 board has been found. Declining the prompt still ends the search and
                // leaves this port open in its current mode.
                ListUsablePorts(ports, unusable);
                // Chỉ chuyển sang V6.0 khi người dùng đồng ý.
                if (ConfirmV6?.Invoke() == true)
                {
                    Mode = HardwareMode.V60;
                    _frameIndex = 0;
                    Progress?.Invoke(0, _package.V60.Count);
                    PortChanged?.Invoke(port);
                    // The handshake is sent again so the board starts asking for frames now that
                    // Mode is V60.
                    TryWrite(v6Handshake);
                }
                return;
            }
            _link.Close();
        }
        ListUsablePorts(ports, unusable);
        // When nothing answered, the first port that could be opened is still reported as current.
        var firstUsable = ports.FirstOrDefault(p => !unusable.Contains(p));
        if (firstUsable is not null)
        {
            PortChanged?.Invoke(firstUsable);
        }
    }

    private void ListUsablePorts(string[] ports, List<string> unusable)
    {
        // The list is only re-sent when some ports were dropped; otherwise the list from the start
        // of the search still holds.
        if (unusable.Count > 0)
        {
            PortsListed?.Invoke([.. ports.Where(p => !unusable.Contains(p))]);
        }
    }

    /// <summary>
    /// Chờ lời đáp tối đa <paramref name="timeoutMs"/>; dừng sớm khi đã có lời đáp.
    /// </summary>
    private async Task<bool> WaitForResponseAsync(int timeoutMs)
    {
        // Both flags are cleared at the start of each wait, so only replies handled after this
        // point count.
        _gotResponse = false;
        _plugRequestSeen = false;
        var waited = 0;
        while (waited < timeoutMs)
        {
            await Task.Delay(PollIntervalMs);
            if (_gotResponse)
            {
                return true;
            }
            waited += PollIntervalMs;
        }
        // The final check catches a reply that landed during the last delay.
        return _gotResponse;
    }

    /// <summary>
    /// Lệnh bắt tay của mạch V6.0: 135 byte ngẫu nhiên, phần đầu ghi đè cố định.
    /// </summary>
    private static byte[] BuildV6Handshake()
    {
        // The frame is 135 bytes. After the fixed header, bytes 7..134 stay random.
        var data = new byte[SerialLink.CommandSize - 1];
        Random.Shared.NextBytes(data);
        data[0] = 170;
        data[1] = 50;
        data[2] = 100;
        data[3] = data[4] = data[5] = data[6] = 0;
        return data;
    }

    /// <summary>
    /// This runs on the serial driver's thread. Parsing is posted to the session's context so state
    /// changes stay on one thread.
    /// </summary>
    private void OnLinkDataReceived(object? sender, EventArgs e)
    {
        // Nghỉ một nhịp cho cụm byte chạy tới hết rồi mới đọc.
        Thread.Sleep(ResponseSettleMs);
        if (!_link.IsOpen)
        {
            return;
        }
        var data = _link.ReadAvailable();
        if (data.Length == 0)
        {
            return;
        }
        if (DeviceReply.IsPlugRequest(data))
        {
            // A plug request alone does not count as a handshake reply, which is what triggers the
            // single resend in the search.
            _plugRequestSeen = true;
        }
        else
        {
            _gotResponse = true;
        }
        _context.Post(_ => HandleResponse(data), null);
    }

    internal void HandleResponse(byte[] data)
    {
        // A response posted before Dispose can still arrive afterwards and is dropped here.
        if (_disposed)
        {
            return;
        }
        if (Mode == HardwareMode.V60)
        {
            RestartAckTimer();
            HandleV6(data);
            // Gói 132 byte là mạch V6.0 đang hỏi frame.
            if (data.Length == DeviceReply.V6RequestLength)
            {
                Mode = HardwareMode.V60;
            }
            return;
        }
        if (data.Length < 2)
        {
            return;
        }
        // Unknown model codes keep the previous mode instead of resetting it.
        Mode = data[1] switch
        {
            0x04 => HardwareMode.V80,
            0x05 => HardwareMode.V82,
            0x06 => HardwareMode.V90,
            _ => Mode,
        };
        // Only a board whose model was never identified is limited to five groups.
        if (Mode == HardwareMode.Unknown && _package.GroupCount > 5)
        {
            Message?.Invoke("Phiên bản mạch chỉ hỗ trợ tối đa 5 nhóm\nVui lòng kiểm tra lại");
            return;
        }
        // Only a reply echoing the handshake of the last command advances the transfer. Every such
        // reply pushes the ack deadline another 500 ms out.
        if (data[0] == _link.Handshake)
        {
            RestartAckTimer();
            if (data[1] is 0x04 or 0x05 or 0x06)
            {
                SendNextFrame(_package.For(Mode));
            }
            else if (data[1] == 0xAA)
            {
                // 0xAA means the board wants the start command again; a new handshake byte is
                // generated for it.
                _link.SendCommand(DeviceCommand.StartSendData);
            }
            if (data.Length == DeviceReply.V6RequestLength)
            {
                Mode = HardwareMode.V60;
            }
        }
        else if (DeviceReply.IsPlugRequest(data))
        {
            // A plug request that is not a handshake reply starts a fresh search. The task is not
            // awaited, so its failures are not observed here.
            _ = SearchAsync();
        }
    }

    /// <summary>
    /// Each call sends at most one frame; the next one is sent only after the board echoes the
    /// following handshake.
    /// </summary>
    private void SendNextFrame(IReadOnlyList<byte[]> frames)
    {
        if (_frameIndex < frames.Count)
        {
            TryWrite(frames[_frameIndex]);
            _frameIndex++;
            Progress?.Invoke(_frameIndex, frames.Count);
            PortChanged?.Invoke(_link.PortName);
            return;
        }
        // The timer is stopped before Reset so the finished transfer is not reported as a timeout.
        StopAckTimer();
        Succeeded = true;
        _link.SendCommand(DeviceCommand.Reset);
        // In auto mode the port stays open and the index restarts. The next cycle begins when the
        // board answers again.
        if (AutoRepeat)
        {
            AutoCount++;
            _frameIndex = 0;
            AutoCompleted?.Invoke(AutoCount);
            return;
        }
        _link.Close();
        Completed?.Invoke(Mode);
    }

    private void HandleV6(byte[] data)
    {
        var frames = _package.V60;
        // Gói 132 byte: mạch V6.0 hỏi frame kế tiếp.
        if (data.Length == DeviceReply.V6RequestLength && _frameIndex < frames.Count)
        {
            TryWrite(frames[_frameIndex]);
            _frameIndex++;
        }
        // Only packets starting with 170 advance or finish the transfer.
        if (data[0] != DeviceReply.V6Ack)
        {
            return;
        }
        if (_frameIndex >= frames.Count)
        {
            // After the last V6.0 frame, a 35-byte zero block is sent before closing.
            TryWrite(new byte[35]);
            StopAckTimer();
            Succeeded = true;
            _link.Close();
            Completed?.Invoke(HardwareMode.V60);
            return;
        }
        TryWrite(frames[_frameIndex]);
        _frameIndex++;
        Progress?.Invoke(_frameIndex, frames.Count);
        PortChanged?.Invoke(_link.PortName);
    }

    private void TryWrite(byte[] data)
    {
        try
        {
            _link.Write(data);
        }
        catch (Exception e) when (e is IOException or InvalidOperationException or TimeoutException)
        {
            // Quá trình bị kéo rút
        }
    }

    private void RestartAckTimer() => _ackTimer.Change(AckTimeoutMs, Timeout.Infinite);

    private void StopAckTimer() => _ackTimer.Change(Timeout.Infinite, Timeout.Infinite);

    private void OnAckTimeout()
    {
        if (_disposed)
        {
            return;
        }
        // A timeout restarts from the first frame. In auto mode the port stays open so the next
        // cycle can continue.
        _frameIndex = 0;
        if (!AutoRepeat)
        {
            _link.Close();
        }
        // A timeout after a successful transfer is not reported as a failure.
        if (!Succeeded)
        {
            Failed?.Invoke();
        }
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }
        _disposed = true;
        // Unsubscribing first stops new responses being posted; already posted ones are dropped by
        // the _disposed checks.
        _link.DataReceived -= OnLinkDataReceived;
        _ackTimer.Dispose();
        _link.Close();
    }
}

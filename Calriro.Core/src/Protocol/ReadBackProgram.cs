using Calriro.Core.Models;

namespace Calriro.Core.Protocol;

/// <summary>
/// Kết quả đọc chương trình từ mạch:
/// các group, cài đặt chung và dữ liệu ROM thô để có thể gửi lại.
/// </summary>
/// <param name="Groups">Các group đã giải mã.</param>
/// <param name="Settings">Cài đặt chung đã giải mã.</param>
/// <param name="ChannelCount">Tổng số kênh của các group.</param>
/// <param name="Rom">Dữ liệu ROM thô đọc từ mạch.</param>
public sealed record ReadBackProgram(
    IReadOnlyList<GroupModel> Groups,
    GlobalSettings Settings,
    int ChannelCount,
    byte[] Rom)
{
    /// <summary>Số byte đã sử dụng trên mạch (ROM + dữ liệu).</summary>
    public int UsedBytes { get; init; }
}

namespace Calriro.Core.Models;

/// <summary>
/// Sơ đồ port / kênh: mỗi cột của <see cref="Target"/> là một kênh chứa các port (bắt đầu từ 1),
/// <see cref="Source"/> chứa các port chưa được gán cho kênh nào.
/// </summary>
public sealed class PortMap
{
    /// <summary>
    /// Ports are numbered 1 to PortCount, at most 110, the size of the map data. In ToMapData, 111
    /// and above end a source column.
    /// </summary>
    public const int MaxValue = 111;
    public const int TargetRows = 15;
    public const int SourceRows = 17;
    public const int SourceColumns = 7;
    public const int MaxPortsPerChannel = TargetRows;

    private PortMap(byte[] header, CellMatrix source, CellMatrix target, int portCount)
    {
        Header = header;
        Source = source;
        Target = target;
        PortCount = Math.Clamp(portCount, 0, 110);
    }

    /// <summary>Số port của mỗi kênh.</summary>
    public byte[] Header { get; }

    /// <summary>Ma trận nguồn (17 hàng × 7 cột) — port chưa được gán.</summary>
    public CellMatrix Source { get; }

    /// <summary>Ma trận đích (15 hàng × số kênh).</summary>
    public CellMatrix Target { get; }

    /// <summary>Số kênh.</summary>
    public int ChannelCount => Header.Length;

    public int PortCount { get; private set; }

    public void SetPortCount(int portCount) => PortCount = Math.Clamp(portCount, 0, 110);

    /// <summary>Sơ đồ mặc định: port i + 1 cho kênh i, các port còn lại vào nguồn.</summary>
    public static PortMap CreateDefault(int channels, int portCount = 110)
    {
        var header = new byte[channels];
        for (var i = 0; i < header.Length; i++) header[i] = 1;

        var map = new PortMap(header, new CellMatrix(SourceRows, SourceColumns), new CellMatrix(TargetRows, channels), portCount);
        for (var i = 0; i < channels; i++)
            map.Target[i / channels, i % channels] = (byte)(i + 1);
        // Ports channels + 1 to PortCount go to the source, even a single one. With 8 channels and
        // 110 ports, ports 9-110 fill 6 columns of 17.
        map.FillSource(channels + 1, 1);

        return map;
    }

    /// <summary>Bản sao độc lập của sơ đồ.</summary>
    public PortMap Clone() => new((byte[])Header.Clone(), Source.Clone(), Target.Clone(), PortCount);

    /// <summary>
    /// Đổi số kênh: tạo sơ đồ mặc định mới rồi chép phần target, source và header còn nằm trong phạm vi.
    /// </summary>
    public PortMap Resize(int channels)
    {
        // A copy is returned, never this instance.
        if (channels == ChannelCount)
            return Clone();

        var result = CreateDefault(channels, PortCount);
        // CopyInto clears the destination first, so only cells inside both sizes survive and the
        // default ports of added channels are dropped. Added channels keep header 1 from the
        // default.
        CopyInto(Target, result.Target);
        CopyInto(Source, result.Source);
        Array.Copy(Header, result.Header, Math.Min(Header.Length, channels));
        return result;
    }

    /// <summary>Xoá <paramref name="to"/> rồi chép các ô chung kích thước từ <paramref name="from"/>.</summary>
    private static void CopyInto(CellMatrix from, CellMatrix to)
    {
        to.Clear();
        for (var i = 0; i < to.RowCount; i++)
            for (var j = 0; j < to.ColumnCount; j++)
            {
                if (i < from.RowCount && j < from.ColumnCount)
                    to[i, j] = from[i, j];
            }
    }

    /// <summary>Phân bổ lại port theo <see cref="Header"/>.</summary>
    public void RebuildFromHeader()
    {
        for (var i = 0; i < Header.Length; i++)
        {
            // Headers above 15 are cut modulo 10, so 23 becomes 3.
            if (Header[i] > MaxPortsPerChannel)
                Header[i] = (byte)(Header[i] % 10);
        }

        byte startValue = 1;
        Target.Clear();
        for (var i = 0; i < Header.Length; i++)
        {
            if (Header[i] <= Target.RowCount)
            {
                // Channels take consecutive ports in header order: headers 2, 3 give ports 1-2 and
                // 3-5, and the source starts at 6. Ports past PortCount are not written.
                var end = Math.Min(startValue + Header[i], PortCount + 1);
                Target.FillColumnData(i, (byte)startValue, (byte)Math.Max(0, end - startValue));
            }
            startValue += Header[i];
        }

        // With minLength 2 the source stays empty when only one port is left over.
        FillSource(startValue, 2);
    }

    /// <summary>
    /// Điền nguồn từ <paramref name="startValue"/> đến port cuối, theo từng cột (hết số hàng rồi sang cột tiếp);
    /// để trống khi còn ít hơn <paramref name="minLength"/> port.
    /// </summary>
    private void FillSource(int startValue, int minLength)
    {
        Source.Clear();
        // Filling is column-major: with 20 ports left, 17 go down column 0 and 3 into column 1. At
        // most 110 ports remain, which fits the 119 source cells.
        var remaining = PortCount + 1 - startValue;
        if (remaining < minLength)
            return;

        for (var j = 0; j < remaining; j++)
            Source[j % Source.RowCount, j / Source.RowCount] = (byte)(startValue + j);
    }

    /// <summary>Đặt cùng một số port cho mọi kênh.</summary>
    public void SetAllHeaders(byte portsPerChannel)
    {
        for (var i = 0; i < Header.Length; i++) Header[i] = portsPerChannel;
        RebuildFromHeader();
    }

    /// <summary>Chuyển một port từ nguồn sang cột target.</summary>
    public bool MoveSourceToTarget(int sourceRow, int sourceColumn, int targetColumn)
    {
        var port = Source[sourceRow, sourceColumn];
        // The insert comes first, so the header and source change only when the target column had
        // room. The cumulative remove pulls later source ports back to close the gap.
        if (port == null || !InsertIntoTarget(targetColumn, port.Value))
            return false;

        Header[targetColumn]++;
        Source.Remove(sourceRow, sourceColumn, cumulative: true);
        return true;
    }

    /// <summary>Di chuyển port từ cột target này sang cột khác.</summary>
    public bool MoveTargetToTarget(int row, int column, int targetColumn)
    {
        var port = Target[row, column];
        // Inserting before clearing leaves everything unchanged when the destination column is
        // full.
        if (port == null || !InsertIntoTarget(targetColumn, port.Value))
            return false;

        Target[row, column] = null;
        Target.SortColumn(column);
        Header[targetColumn]++;
        Header[column]--;
        return true;
    }

    /// <summary>Trả một target port về vùng nguồn — giảm header của kênh rồi phân bổ lại.</summary>
    public bool MoveTargetToSource(int row, int column)
    {
        // The selected cell only has to be non-empty. The header drops by one and every channel is
        // renumbered from the headers, so manual placements are lost, and the port returned to the
        // source is the channel's last one, not necessarily the selected one.
        if (Target[row, column] == null || Header[column] == 0)
            return false;

        Header[column]--;
        RebuildFromHeader();
        return true;
    }

    /// <summary>Chèn vào ô trống đầu tiên của cột target rồi sắp lại cột.</summary>
    private bool InsertIntoTarget(int column, byte value)
    {
        for (var i = 0; i < Target.RowCount; i++)
        {
            // A column holds at most 15 ports, and the insert fails when it is full.
            if (Target[i, column] == null)
            {
                Target[i, column] = value;
                Target.SortColumn(column);
                return true;
            }
        }
        return false;
    }

    /// <summary>Dữ liệu gửi lên mạch (110 byte): byte n-1 = kênh của port n, 255 cho port nằm trong nguồn.</summary>
    public byte[] ToMapData()
    {
        // Ports not found anywhere stay 0, which reads as channel 0.
        var data = new byte[110];
        for (var col = 0; col < Target.ColumnCount; col++)
        {
            for (var row = 0; row < Target.RowCount; row++)
            {
                var port = Target[row, col];
                // Stopping at the first null relies on target columns keeping their nulls at the
                // bottom.
                if (port == null)
                    break;
                if (port.Value >= 1 && port.Value <= data.Length)
                    data[port.Value - 1] = (byte)col;
            }
        }
        // The source is written after the target, so a port found in both is sent as 255.
        for (var col = 0; col < Source.ColumnCount; col++)
        {
            for (var row = 0; row < Source.RowCount; row++)
            {
                var port = Source[row, col];
                if (port == null || port.Value >= MaxValue)
                    break;
                if (port.Value >= 1)
                    data[port.Value - 1] = 255;
            }
        }
        return data;
    }

    /// <summary>
    /// Đọc sơ đồ port lưu trong ROM từ vị trí <paramref name="startIndex"/>: byte n-1 = kênh của port n.
    /// </summary>
    public static PortMap FromRom(byte[] data, int startIndex, int channels, int portCount = 110)
    {
        var map = CreateDefault(channels, portCount);
        map.Target.Clear();
        map.Source.Clear();
        Array.Clear(map.Header, 0, map.Header.Length);

        // At most PortCount bytes are read, never past the array; a start past the end reads
        // nothing.
        var available = Math.Max(0, Math.Min(map.PortCount, data.Length - startIndex));
        // Keeping at least one counter means zero channels still works, and then every port goes
        // to the source.
        var counters = new int[Math.Max(channels, 1)];
        var overflow = new List<byte>();
        for (var port = 1; port <= available; port++)
        {
            var channel = data[startIndex + port - 1];
            // Channel values past the channel count, 255 included, and ports beyond 15 for one
            // channel go to the source.
            if (channel >= channels || counters[channel] >= MaxPortsPerChannel)
                overflow.Add((byte)port);
            else
            {
                // Ports are visited in ascending order, so each target column comes out sorted
                // with nulls at the bottom.
                map.Target[counters[channel], channel] = (byte)port;
                counters[channel]++;
            }
        }
        for (var channel = 0; channel < channels; channel++)
            map.Header[channel] = (byte)counters[channel];
        // The source holds 17 × 7 = 119 ports, and any further overflow is dropped.
        for (var index = 0; index < overflow.Count && index < SourceRows * SourceColumns; index++)
            map.Source[index % SourceRows, index / SourceRows] = overflow[index];

        return map;
    }
}

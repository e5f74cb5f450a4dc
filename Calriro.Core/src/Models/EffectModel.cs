namespace Calriro.Core.Models;

/// <summary>
/// Một hiệu ứng trong group.
/// </summary>
public sealed class EffectModel
{
    private CellMatrix _value;
    private byte[]? _delays;
    private int _delay;
    /// <summary>
    /// The tick cache is dropped when Value, Delays or Delay is replaced, but not when the Delays
    /// array is edited in place. A row count change on the same matrix is caught by the length
    /// check in RowTicks.
    /// </summary>
    private int[]? _rowTicks;

    public EffectModel(int columns)
    {
        _value = new CellMatrix(0, columns);
    }

    public EffectModel(CellMatrix value)
    {
        _value = value;
    }

    /// <summary>Ma trận dữ liệu của hiệu ứng (dòng × kênh).</summary>
    public CellMatrix Value
    {
        get => _value;
        set
        {
            _value = value;
            _rowTicks = null;
        }
    }

    /// <summary>Số kênh (cột) của hiệu ứng.</summary>
    public int Columns
    {
        get => _value.ColumnCount;
        set => _value.ColumnCount = value;
    }

    /// <summary>Delay theo từng dòng (uint8); null khi dùng delay chung.</summary>
    public byte[]? Delays
    {
        get => _delays;
        set
        {
            _delays = value;
            _rowTicks = null;
        }
    }

    /// <summary>Delay chung cho hiệu ứng này.</summary>
    public int Delay
    {
        get => _delay;
        set
        {
            _delay = value;
            _rowTicks = null;
        }
    }

    public int RepeatCount { get; set; } = 1;

    /// <summary>Delay khi chuyển sang hiệu ứng tiếp theo.</summary>
    public int DelaySwitchEffect { get; set; }

    public string? EffectName { get; set; }

    /// <summary>Dòng đầu tiên hiển thị khi mở chỉnh sửa.</summary>
    public int DisplayFromRow { get; set; }

    /// <summary>Có delay theo dòng và các dòng không cùng một delay.</summary>
    public bool HasRowDelays
    {
        get
        {
            var rows = _value.RowCount;
            // Fewer than two rows never counts as row delays. Rows past the end of Delays use the
            // shared delay.
            if (_delays == null || rows < 2)
                return false;

            var first = RowDelay(0);
            for (var i = 1; i < rows; i++)
            {
                if (RowDelay(i) != first)
                    return true;
            }
            return false;
        }
    }

    /// <summary>Delay của một dòng: lấy từ delay theo dòng nếu có, nếu không là delay chung.</summary>
    public byte RowDelay(int row) =>
        _delays is { Length: > 0 } delays && row >= 0 && row < delays.Length
            ? delays[row]
            : (byte)Math.Clamp(_delay, 0, 255);

    /// <summary>Tổng tick một vòng (cộng delay của mọi dòng).</summary>
    internal int RowTickTotal => RowTicks[^1];

    /// <summary>Dòng đang phát tại <paramref name="tick"/> trong một vòng.</summary>
    internal int RowAtTick(int tick)
    {
        var ticks = RowTicks;
        // With no rows there is a single mark, and row 0 is returned.
        if (ticks.Length < 2)
            return 0;

        // A tick exactly on a mark returns that row. Between marks, ~index - 1 is the row that
        // started before it: with marks [0, 2, 5], tick 3 gives row 1. Zero-delay rows make equal
        // marks, and BinarySearch does not specify which of them it hits.
        var index = Array.BinarySearch(ticks, tick);
        if (index < 0)
            index = ~index - 1;
        // Ticks at or past the total map to the last row, and negative ticks map to row 0.
        return Math.Clamp(index, 0, ticks.Length - 2);
    }

    /// <summary>Độ dài hiệu ứng theo tick: tổng một vòng × repeat (+ delay chuyển hiệu ứng).</summary>
    internal int GetTickLength(bool includeDelaySwitchEffect) =>
        RowTickTotal * RepeatCount + (includeDelaySwitchEffect ? DelaySwitchEffect : 0);

    /// <summary>Mốc tick cộng dồn của từng dòng trong một vòng.</summary>
    private int[] RowTicks
    {
        get
        {
            var rows = _value.RowCount;
            if (_rowTicks == null || _rowTicks.Length != rows + 1)
            {
                var ticks = new int[rows + 1];
                for (var i = 0; i < rows; i++)
                    ticks[i + 1] = ticks[i] + RowDelay(i);
                _rowTicks = ticks;
            }
            return _rowTicks;
        }
    }
}

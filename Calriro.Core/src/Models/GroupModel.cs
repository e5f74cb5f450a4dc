/*
 * Models a group as an ordered list of effects that share one channel count, and maps an absolute
 * tick count to the effect and row playing at that moment. GetPlayingRowData calls GetEffect,
 * which wraps the tick over the summed lengths of all effects and then picks the row inside that
 * effect.
 */
namespace Calriro.Core.Models;

/// <summary>
/// Một group = chuỗi hiệu ứng phát tuần tự trên <see cref="ColumnCount"/> kênh.
/// </summary>
public sealed class GroupModel
{
    private int _columnCount;

    public GroupModel(int columns, bool groupDelay = true)
    {
        _columnCount = columns;
        // Delay chung của group: Delays rỗng.
        GroupDelay = groupDelay;
        if (groupDelay)
            Delays = Array.Empty<byte>();
    }

    public List<GroupSpan> GroupSpans { get; set; } = new();

    public string? GroupName { get; set; }

    public bool Selected { get; set; }

    public byte[]? Repeats { get; set; }

    public bool SpansSaved { get; set; }

    public byte[]? Delays { get; set; }

    /// <summary>true: delay áp dụng chung cho toàn group.</summary>
    public bool GroupDelay { get; set; }

    public int ColumnCount
    {
        get => _columnCount;
        set
        {
            // Equal values return early so no effect is touched; otherwise each effect is resized
            // through its Columns setter, which keeps the cells of the columns that remain.
            if (_columnCount == value)
                return;
            _columnCount = value;
            foreach (var effect in Effects)
                effect.Columns = value;
        }
    }

    public List<EffectModel> Effects { get; set; } = new();

    public EffectModel AddEffect()
    {
        var effect = new EffectModel(_columnCount);
        Effects.Add(effect);
        return effect;
    }

    /// <summary>
    /// <paramref name="tickOffset"/> = số tick đã trôi qua trong hiệu ứng trả về.
    /// </summary>
    public EffectModel? GetEffect(int tickCount, bool includeDelaySwitchEffect, out int tickOffset)
    {
        tickOffset = 0;
        var total = 0;
        foreach (var effect in Effects)
            total += effect.GetTickLength(includeDelaySwitchEffect);

        // A zero total, such as no effects or effects without rows, returns null and also avoids
        // taking a modulo by zero.
        if (total <= 0)
            return null;

        // The tick wraps over the whole sequence: with effect lengths 30 and 20, tickCount 85
        // gives 85 % 50 = 35, which is past the first effect, so the second is returned with
        // tickOffset 5.
        var tick = tickCount % total;
        var passed = 0;
        foreach (var effect in Effects)
        {
            var length = effect.GetTickLength(includeDelaySwitchEffect);
            if (tick < passed + length)
            {
                tickOffset = tick - passed;
                return effect;
            }
            passed += length;
        }
        return null;
    }

    /// <summary>Dòng đang phát ở tick này.</summary>
    public byte?[]? GetPlayingRowData(int tickCount, bool includeDelaySwitchEffect = true)
    {
        var effect = GetEffect(tickCount, includeDelaySwitchEffect, out var offset);
        if (effect == null || effect.Value.RowCount == 0)
            return null;

        var matrix = effect.Value;
        var total = effect.RowTickTotal;
        if (total <= 0)
            return null;

        var ds = includeDelaySwitchEffect ? effect.DelaySwitchEffect : 0;
        var main = effect.RepeatCount * total;
        // After RepeatCount loops the last row is held for the switch delay. For 3 rows of delay
        // 2, total is 6; with repeat 2, main is 12, so offset 13 with ds 4 shows the last row,
        // while offset 8 maps to tick 2, which is row 1.
        if (offset >= main && offset < main + ds)
            return matrix.GetRow(matrix.RowCount - 1);

        return matrix.GetRow(effect.RowAtTick(offset % total));
    }
}

/// <summary>Dải kênh của group.</summary>
public struct GroupSpan
{
    public GroupSpan(int start, int end)
    {
        StartIndex = start;
        EndIndex = end;
        // Repeat starts at 1 here, but default(GroupSpan) leaves it at 0.
        Repeat = 1;
    }

    public int StartIndex { get; set; }

    public int EndIndex { get; set; }

    public int Repeat { get; set; }
}

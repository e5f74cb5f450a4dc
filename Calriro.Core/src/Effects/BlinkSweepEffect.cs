/*
 * Sweeps across the columns one after another, left to right or mirrored when _fromRight is set.
 * Each column blinks for Repeat cycles and then stays lit to the last row, while columns not yet
 * reached remain at Background.
 */
using System.ComponentModel;
using Calriro.Core.Models;

namespace Calriro.Core.Effects;

/// <summary>
/// Nháy lần lượt từng cột rồi giữ sáng, từ trái sang phải hoặc ngược lại (SangDan).
/// </summary>
public sealed class BlinkSweepEffect : BuiltInEffect
{
    private readonly bool _fromRight;

    public BlinkSweepEffect(
        int columnCount,
        bool fromRight,
        byte background = 0,
        byte brightness = 15,
        byte repeat = 10)
        : base(fromRight ? BuiltInEffectType.NhapNhaySangTuPhai : BuiltInEffectType.NhapNhaySangTuTrai, columnCount)
    {
        _fromRight = fromRight;
        Brightness = brightness;
        Background = background;
        Repeat = repeat;
        Delay = 3;
    }

    [DisplayName("Nháy lặp")]
    public int Repeat { get; set; }

    protected override CellMatrix? GenerateCore()
    {
        if (Repeat < 0)
        {
            return null;
        }
        // The extra final row has every column lit. With 2 columns and Repeat 1 there are 5 rows:
        // column 0 reads lit, Background, lit, lit, lit, and column 1 reads Background,
        // Background, lit, Background, lit.
        var length = Repeat * 2 * ColumnCount + 1;
        var value = CreateBackground(length);
        var span = Repeat * 2;
        for (var j = 0; j < ColumnCount; j++)
        {
            var column = _fromRight ? ColumnCount - j - 1 : j;
            var passStart = span * j;
            var fadeStart = span * (j + 1);
            for (var i = passStart; i < length; i++)
            {
                value[i, column] = i >= fadeStart || (i - passStart) % 2 == 0 ? Brightness : Background;
            }
        }
        return value;
    }
}

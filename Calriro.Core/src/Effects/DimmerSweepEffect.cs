/*
 * Lights the columns one after another with a 16-row ramp from 0 to 15. Each column starts 8 rows
 * after the previous one and stays at 15 to the end, and fromRight mirrors the column order.
 */
using Calriro.Core.Models;

namespace Calriro.Core.Effects;

/// <summary>
/// Một cột sáng 16 bước, lần lượt từ cột đầu đến cột cuối (dimmer tuan tự).
/// </summary>
public sealed class DimmerSweepEffect : BuiltInEffect
{
    private readonly bool _fromRight;

    public DimmerSweepEffect(int columnCount, bool fromRight)
        : base(fromRight ? BuiltInEffectType.DimmerTuPhai : BuiltInEffectType.DimmerTuTrai, columnCount)
    {
        _fromRight = fromRight;
        Background = 0;
        Brightness = 15;
    }

    protected override CellMatrix? GenerateCore()
    {
        // With 4 columns this gives 3*8+16 = 40 rows, and the last ramp fills rows 24..39.
        var length = (ColumnCount - 1) * 8 + 16;
        var value = CreateBackground(length);
        for (var column = 0; column < ColumnCount; column++)
        {
            var drawn = _fromRight ? ColumnCount - column - 1 : column;
            for (var step = 0; step < 16; step++)
                value[step + column * 8, drawn] = (byte)step;
            for (var row = 16 + column * 8; row < length; row++)
                value[row, drawn] = 15;
        }
        return value;
    }
}

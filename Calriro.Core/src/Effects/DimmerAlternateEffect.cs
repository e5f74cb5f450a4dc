using System.ComponentModel;
using Calriro.Core.Models;

namespace Calriro.Core.Effects;

/// <summary>
/// Dimmer chẵn lẻ: các cột xen kẽ sáng dần và tối dần ngược nhau, mỗi bước <see cref="Step"/>.
/// </summary>
public sealed class DimmerAlternateEffect : BuiltInEffect
{
    public DimmerAlternateEffect(int columnCount) : base(BuiltInEffectType.DimmerChanLe, columnCount)
    {
        Brightness = 15;
        Background = 0;
        Step = 1;
    }

    [DisplayName("Bước")]
    public byte Step { get; set; }

    protected override CellMatrix? GenerateCore()
    {
        // Step 0 would divide by zero in the row count formula.
        if (Step == 0) return null;
        // Rows cover one cycle, fading each way once. Defaults 15, 0, step 1 give 16 / 1 * 2 = 32
        // rows, 16 per half.
        var rowCount = (Brightness - Background + 1) / Step * 2;
        if (rowCount < 0) return null;
        var half = rowCount / 2;
        var value = new CellMatrix(rowCount, ColumnCount);
        var even = true;
        for (var x = 0; x < ColumnCount; x++)
        {
            for (var step = 0; step < half; step++)
            {
                value[step, x] = Level(even, step);
            }
            even = !even;
        }
        // Parity starts again from true, so each column now runs the opposite way.
        even = true;
        for (var x = 0; x < ColumnCount; x++)
        {
            for (var step = half; step < rowCount; step++)
            {
                value[step, x] = Level(!even, step - half);
            }
            even = !even;
        }
        return value;
    }

    private byte Level(bool descending, int step)
    {
        if (descending) return (byte)(Brightness - step * Step);
        var ascending = (byte)(step * Step);
        return ascending > 15 ? (byte)15 : ascending;
    }
}

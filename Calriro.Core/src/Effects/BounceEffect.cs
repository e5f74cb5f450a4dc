/*
 * Moves a single cell to the far column and back over 2 * ColumnCount - 1 rows. With On false,
 * Brightness and Background swap roles, so a dark cell travels across a lit row.
 */
using System.ComponentModel;
using Calriro.Core.Models;

namespace Calriro.Core.Effects;

/// <summary>
/// Chạy và dội lại (ChayVaDap); độ trễ mặc định 6.
/// </summary>
public sealed class BounceEffect : BuiltInEffect
{
    public BounceEffect(int columnCount, byte background = 0, byte brightness = 15, byte delay = 6)
        : base(BuiltInEffectType.ChayVaDap, columnCount)
    {
        Background = background;
        Brightness = brightness;
        Delay = delay;
        On = true;
    }

    /// <summary>Đảo màu: bật/tắt ô sáng.</summary>
    [DisplayName("Bật")]
    public bool On { get; set; }

    protected override CellMatrix? GenerateCore()
    {
        var length = ColumnCount;
        // Every cell is overwritten below, so the null fill never remains.
        var value = new CellMatrix(length * 2 - 1, length, default(byte?));
        var lit = On ? Brightness : Background;
        var dark = On ? Background : Brightness;

        for (var i = 0; i < length; i++)
        {
            for (var j = 0; j < length; j++)
            {
                value[i, j] = j == i ? lit : dark;
            }
        }
        for (var i = 0; i < length; i++)
        {
            for (var j = 0; j < length; j++)
            {
                // Row length - 1 is written by both loops with the same last column, so 3 columns
                // give lit columns 0, 1, 2, 1, 0.
                value[i + length - 1, j] = length - j - 1 == i ? lit : dark;
            }
        }
        return value;
    }
}

/*
 * Builds Repeat pairs of rows; the first row of each pair stays at Background and the second is
 * filled with Brightness across every column. Nothing is produced when Brightness does not exceed
 * Background.
 */
using System.ComponentModel;
using Calriro.Core.Models;

namespace Calriro.Core.Effects;

/// <summary>Nháy: hàng sáng xen kẽ hàng nền (SangDan).</summary>
public sealed class BlinkEffect : BuiltInEffect
{
    public BlinkEffect(int columnCount, byte background = 0, byte brightness = 15, byte repeat = 2)
        : base(BuiltInEffectType.NhapNhay, columnCount)
    {
        Brightness = brightness;
        Background = background;
        Repeat = repeat;
        Delay = 5;
    }

    [DisplayName("Lặp lại")]
    [NumericRange(0, 255)]
    public byte Repeat { get; set; }

    protected override CellMatrix? GenerateCore()
    {
        if (Brightness <= Background)
        {
            return null;
        }
        if (Repeat < 1)
        {
            Repeat = 1;
        }
        const int Length = 2;
        var value = CreateBackground(Repeat * Length);
        for (var i = 0; i < Repeat; i++)
        {
            for (var j = 0; j < ColumnCount; j++)
            {
                // Row i * 2 + 1 is the lit half of pair i, so Repeat 2 gives the rows Background,
                // lit, Background, lit.
                value[i * Length + 1, j] = Brightness;
            }
        }
        return value;
    }
}

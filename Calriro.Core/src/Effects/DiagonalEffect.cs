/*
 * Draws slanted lines: in each row every Gap-th column is lit, and the pattern shifts one column
 * per row, to the right or, with Reverse, to the left. Gap * Repeat rows bring the shift back to
 * its start Repeat times.
 */
using System.ComponentModel;
using Calriro.Core.Models;

namespace Calriro.Core.Effects;

/// <summary>Đường chéo (DuongCheo).</summary>
public sealed class DiagonalEffect : BuiltInEffect
{
    public DiagonalEffect(
        int columnCount,
        byte background = 0,
        byte brightness = 15,
        byte gap = 3,
        byte repeat = 4,
        bool reverse = false)
        : base(BuiltInEffectType.DuongCheo, columnCount)
    {
        Background = background;
        Brightness = brightness;
        Gap = gap;
        Repeat = repeat;
        Reverse = reverse;
        Delay = 5;
    }

    [DisplayName("Cách nhau")]
    [NumericRange(2, 15)]
    public byte Gap { get; set; }

    [DisplayName("Lặp lại")]
    [NumericRange(1, 50)]
    public byte Repeat { get; set; }

    [DisplayName("Chiều ngược")]
    public bool Reverse { get; set; }

    protected override CellMatrix? GenerateCore()
    {
        if (Brightness <= Background || Gap < 2 || Repeat < 1)
        {
            return null;
        }
        var length = Gap * Repeat;
        var value = CreateBackground(length);
        for (var i = 0; i < length; i++)
        {
            var offset = Reverse ? -i : i;
            for (var j = 0; j < ColumnCount; j++)
            {
                // Adding Gap before the second modulo keeps a negative j - offset from giving a
                // negative remainder. With Gap 3, row 1 lights columns 1 and 4 going forward, and
                // columns 2 and 5 when reversed.
                if (((j - offset) % Gap + Gap) % Gap == 0)
                {
                    value[i, j] = Brightness;
                }
            }
        }
        return value;
    }
}

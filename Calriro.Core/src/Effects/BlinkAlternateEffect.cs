/*
 * Builds a blink pattern whose rows light the even columns and then the odd columns in turn,
 * repeated Repeat times. GenerateCore returns null when Brightness does not exceed Background.
 * LightParity writes each lit row.
 */
using System.ComponentModel;
using Calriro.Core.Models;

namespace Calriro.Core.Effects;

/// <summary>Nháy xen kẽ cột chẵn và cột lẻ (SangDan).</summary>
public sealed class BlinkAlternateEffect : BuiltInEffect
{
    public BlinkAlternateEffect(
        int columnCount,
        byte background = 0,
        byte brightness = 15,
        byte repeat = 2,
        byte step = 0)
        : base(BuiltInEffectType.NhapNhayChanLe, columnCount)
    {
        Brightness = brightness;
        Background = background;
        Repeat = repeat;
        Step = step;
        Delay = 5;
    }

    [DisplayName("Lặp lại")]
    [NumericRange(0, 255)]
    public byte Repeat { get; set; }

    [DisplayName("Bước")]
    [NumericRange(0, 15)]
    public byte Step { get; set; }

    protected override CellMatrix? GenerateCore()
    {
        if (Brightness <= Background)
        {
            return null;
        }
        if (Repeat < 1)
        {
            // Repeat 0 is raised to 1 and stored back in the property, so the setting itself
            // changes.
            Repeat = 1;
        }
        // Step 2 with Repeat 1 gives 8 rows: rows 0 and 2 light the even columns, rows 4 and 6 the
        // odd ones, and rows 1, 3, 5 and 7 stay at Background.
        var length = Step == 0 ? 2 * Repeat : Repeat * 4 * Step;
        var value = CreateBackground(length);
        for (var i = 0; i < Repeat; i++)
        {
            if (Step == 0)
            {
                LightParity(value, i * 2, 0);
                LightParity(value, i * 2 + 1, 1);
            }
            else
            {
                var index = i * 4 * Step;
                for (var j = 0; j < Step; j++)
                {
                    LightParity(value, index + j * 2, 0);
                }
                for (var j = 0; j < Step; j++)
                {
                    LightParity(value, index + Step * 2 + j * 2, 1);
                }
            }
        }
        return value;
    }

    private void LightParity(CellMatrix value, int row, int parity)
    {
        // Starting at parity 0 or 1 and stepping by 2 touches every second column of the row.
        for (var j = parity; j < ColumnCount; j += 2)
        {
            value[row, j] = Brightness;
        }
    }
}

/*
 * Column ramps are timed in rows: GenerateCore first works out the row where each column starts to
 * brighten and to darken, then fills every cell from those two rows, so each matrix row is one
 * frame.
 */
namespace Calriro.Core.Effects;

using System;
using Calriro.Core.Models;

// RandomOrderEffect lights columns one per Step in a random order, holds
// them, then darkens them one per Step in another random order.
public sealed class RandomOrderEffect : RandomEffect
{
    public RandomOrderEffect(
        int columnCount,
        byte background = 0,
        byte brightness = 15,
        byte step = 2,
        byte fade = 3,
        byte hold = 4,
        byte seed = 1)
        // Frames is not read here: the row count follows from Step, Fade and Hold.
        : base(BuiltInEffectType.SangNgauNhien, columnCount, 0, seed)
    {
        Background = background;
        Brightness = brightness;
        Step = step;
        Fade = fade;
        Hold = hold;
        Delay = 3;
    }

    [System.ComponentModel.DisplayName("Nhịp")]
    [NumericRange(1, 15)]
    public byte Step { get; set; }

    [System.ComponentModel.DisplayName("Chuyển mức")]
    [NumericRange(1, 15)]
    public byte Fade { get; set; }

    [System.ComponentModel.DisplayName("Giữ sáng")]
    [NumericRange(0, 60)]
    public byte Hold { get; set; }

    protected override CellMatrix? GenerateCore()
    {
        // Fade divides every cell value, and Brightness minus Background must be positive, so
        // either case yields no matrix.
        if (Brightness <= Background || Step < 1 || Fade < 1)
        {
            return null;
        }

        var columns = ColumnCount;
        // This is the row where the last column finishes lighting: with 3 columns, Step 2 and Fade
        // 3 it is 7, so with Hold 4 the columns start darkening at rows 11, 13 and 15.
        var blockLength = ((columns - 1) * Step) + Fade;
        var random = CreateRandom();
        var appearRows = new int[columns];
        var disappearRows = new int[columns];
        var appearOrder = Shuffle(random, columns);
        // Both orders draw from the same random instance, the appear order first, so swapping
        // these calls changes which columns each order gets.
        var disappearOrder = Shuffle(random, columns);
        for (var i = 0; i < columns; i++)
        {
            appearRows[appearOrder[i]] = i * Step;
            disappearRows[disappearOrder[i]] =
                blockLength + Hold + (i * Step);
        }

        // The extra row makes the final frame all Background: the example has 19 rows, and the
        // last ramp down ends on row 18.
        var matrix = CreateBackground((blockLength * 2) + Hold + 1);
        var fadeRange = Brightness - Background;
        for (var row = 0; row < matrix.RowCount; row++)
        {
            for (var column = 0; column < columns; column++)
            {
                var appear = Math.Clamp(row - appearRows[column], 0, Fade);
                var disappear = Math.Clamp(row - disappearRows[column], 0, Fade);
                // appear minus disappear runs from 0 to Fade and is scaled with integer division,
                // so Background 0, Brightness 15 and Fade 3 give 0, 5, 10 and 15.
                matrix[row, column] =
                    (byte)(Background + (fadeRange * (appear - disappear) / Fade));
            }
        }

        return matrix;
    }
}

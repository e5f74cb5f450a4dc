/*
 * Builds a stacking pattern in which cells run in from one side and pile up at the far side. For
 * FromBothSides, cells run in from both edges while the open window narrows. GenerateCore picks
 * the row count from Continuous and Spacing.
 */
using System.ComponentModel;
using Calriro.Core.Models;

namespace Calriro.Core.Effects;

/// <summary>Xếp chồng (ChayDon).</summary>
public sealed class StackEffect : BuiltInEffect
{
    private readonly StackDirection _direction;

    public StackEffect(
        int columnCount,
        StackDirection direction,
        byte background = 0,
        byte brightness = 15,
        bool continuous = true,
        byte spacing = 4)
        : base(direction switch
        {
            StackDirection.FromLeft => BuiltInEffectType.ChayDonTuTrai,
            StackDirection.FromRight => BuiltInEffectType.ChayDonTuPhai,
            _ => BuiltInEffectType.ChayDonTuHaiBen,
        }, columnCount)
    {
        _direction = direction;
        Brightness = brightness;
        Background = background;
        Continuous = continuous;
        Spacing = spacing;
        Delay = 5;
    }

    [DisplayName("Nối tiếp")]
    public bool Continuous { get; set; }

    [DisplayName("Cách nhau")]
    [NumericRange(0, 15)]
    public int Spacing { get; set; }

    protected override CellMatrix? GenerateCore()
    {
        if (Brightness <= Background || Spacing < 0)
        {
            return null;
        }
        var length = ColumnCount;
        if (_direction == StackDirection.FromBothSides)
        {
            return GenerateBothSides(length);
        }

        // Continuous with 3 columns and Spacing 1 gives (3 - 1) * 2 + 1 = 5 rows.
        var rowCount = Continuous
            ? (length - 1) * (Spacing + 1) + 1
            : length * (length + 1) / 2;
        var result = CreateBackground(rowCount);
        if (!Continuous)
        {
            return result;
        }

        var reverse = _direction == StackDirection.FromRight;

        // A new runner starts every Spacing + 1 rows and moves one column per row; cells past the
        // last row are dropped.
        for (var i = 0; i < rowCount; i += Spacing + 1)
        {
            for (var j = 0; j < Math.Min(length, rowCount); j++)
            {
                var stackRow = j + i;
                if (stackRow < rowCount)
                {
                    result[stackRow, reverse ? length - j - 1 : j] = Brightness;
                }
            }
        }

        for (var j = 0; j < length; j++)
        {
            // The j-th column from the far end is held lit from row length + Spacing * j onward.
            // With 3 columns and Spacing 1, the far column stays lit from row 3.
            for (var i = length + Spacing * j; i < rowCount; i++)
            {
                result[i, reverse ? j : length - j - 1] = Brightness;
            }
        }
        return result;
    }

    private CellMatrix GenerateBothSides(int length)
    {
        var rowCount = 0;
        // Window widths n, n - 2, n - 4 and so on are summed, so 5 columns give 9 rows and 4
        // columns give 6.
        for (var k = 0; length - 2 * k >= 1; k++)
        {
            rowCount += length - 2 * k;
        }
        var result = CreateBackground(rowCount);
        var skip = 0;
        var right = length;
        // Each pass fills right - skip rows starting at row i + skip, then narrows the window by
        // one column on each side. Because i advances using the narrowed bounds, 5 columns place
        // the passes at rows 0, 5 and 8.
        for (var i = 0; i < rowCount && skip < right; skip++, right--, i += right - skip + 1)
        {
            for (var j = skip; j < right; j++)
            {
                for (var n = skip; n < right; n++)
                {
                    if (j == n || right - (n - skip) - 1 == j)
                    {
                        result[n + i, j] = Brightness;
                    }
                }
                for (var n = 0; n < length; n++)
                {
                    // Columns outside the window stay lit in every row of this pass.
                    if (n < skip || n > right - 1)
                    {
                        result[j + i, n] = Brightness;
                    }
                }
            }
        }
        return result;
    }
}

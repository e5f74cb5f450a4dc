/*
 * Builds a wipe that lights the display step by step from the chosen side and picks its effect
 * type from the direction. It paints Brightness over a background matrix, and for the center and
 * both-sides directions it uses the WipeMath edge helpers in the opposite pairing to
 * WipeOffEffect.
 */
using Calriro.Core.Models;

namespace Calriro.Core.Effects;

/// <summary>
/// Dần sáng from one side.
/// </summary>
public sealed class WipeOnEffect : BuiltInEffect
{
    private readonly WipeDirection _direction;

    public WipeOnEffect(int columnCount, WipeDirection direction, byte background = 0, byte brightness = 15)
        : base(direction switch
        {
            WipeDirection.FromLeft => BuiltInEffectType.SangDanTuTrai,
            WipeDirection.FromRight => BuiltInEffectType.SangDanTuPhai,
            WipeDirection.FromCenter => BuiltInEffectType.SangDanTuGiua,
            _ => BuiltInEffectType.SangDanTuHaiBen,
        }, columnCount)
    {
        _direction = direction;
        Brightness = brightness;
        Background = background;
        Delay = 8;
    }

    protected override CellMatrix? GenerateCore()
    {
        // Gives no matrix unless Brightness exceeds Background.
        if (Brightness <= Background) return null;

        var rows = WipeMath.RowCount(_direction, ColumnCount);
        var value = CreateBackground(rows);

        switch (_direction)
        {
            case WipeDirection.FromLeft:
                // The rows equal the columns here, and the swapped index lights row k in columns 0
                // to k; with 4 columns, row 0 lights only column 0 and row 3 lights all four.
                for (var r = 0; r < rows; r++)
                    for (var c = r; c < ColumnCount; c++)
                        value[c, r] = Brightness;
                break;
            case WipeDirection.FromRight:
                // Mirror of the left case: row r lights the last r + 1 columns.
                for (var c = 0; c < ColumnCount; c++)
                    for (var r = c; r < rows; r++)
                        value[r, ColumnCount - c - 1] = Brightness;
                break;
            case WipeDirection.FromCenter:
                // Reversed order puts the fully lit row last, so the lit center widens outward.
                WipeMath.CloseFromEdges(value, ColumnCount, rows, Brightness, Background, reverse: true);
                break;
            case WipeDirection.FromBothSides:
                // Row k is lit in the outer k + 1 columns at each edge, closing toward the center.
                WipeMath.OpenFromEdges(value, ColumnCount, rows, Brightness, Background, reverse: false);
                break;
        }

        return value;
    }
}

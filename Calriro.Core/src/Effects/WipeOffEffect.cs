/*
 * Builds a wipe that darkens the display step by step from the chosen side and picks its effect
 * type from the direction. GenerateCore starts from a background matrix and paints the still-lit
 * cells with Brightness, using one row per step. The center and both-sides directions reuse the
 * WipeMath edge helpers.
 */
using Calriro.Core.Models;

namespace Calriro.Core.Effects;

/// <summary>
/// Dần tắt toward one side.
/// </summary>
public sealed class WipeOffEffect : BuiltInEffect
{
    private readonly WipeDirection _direction;

    /// <summary>
    /// Every direction other than left, right and center maps to the both-sides type.
    /// </summary>
    public WipeOffEffect(int columnCount, WipeDirection direction, byte background = 0, byte brightness = 15)
        : base(direction switch
        {
            WipeDirection.FromLeft => BuiltInEffectType.TatDanTuTrai,
            WipeDirection.FromRight => BuiltInEffectType.TatDanTuPhai,
            WipeDirection.FromCenter => BuiltInEffectType.TatDanTuGiua,
            _ => BuiltInEffectType.TatDanTuHaiBen,
        }, columnCount)
    {
        _direction = direction;
        Brightness = brightness;
        Background = background;
        Delay = 8;
    }

    protected override CellMatrix? GenerateCore()
    {
        // Gives no matrix unless Brightness exceeds Background, as the defaults 15 over 0 do.
        if (Brightness <= Background) return null;

        // Left and right use one row per column; the other directions use (columns + 1) / 2, so 7
        // columns give 4 rows.
        var rows = WipeMath.RowCount(_direction, ColumnCount);
        var value = CreateBackground(rows);

        switch (_direction)
        {
            case WipeDirection.FromLeft:
                // With 4 columns, row 0 is lit in columns 0-3, row 1 in columns 1-3 and row 3 only
                // in column 3.
                for (var r = 0; r < rows; r++)
                    for (var c = r; c < ColumnCount; c++)
                        value[r, c] = Brightness; // dark from the left
                break;
            case WipeDirection.FromRight:
                // Row r stays lit in columns 0 to ColumnCount - r - 1.
                for (var r = 0; r < rows; r++)
                    for (var c = r; c < ColumnCount; c++)
                        value[r, ColumnCount - c - 1] = Brightness; // dark from the right (mirrored)
                break;
            case WipeDirection.FromCenter:
                // Reversed order puts the fully dark row last, so the dark area widens from the
                // center outward.
                WipeMath.OpenFromEdges(value, ColumnCount, rows, Brightness, Background, reverse: true);
                break;
            case WipeDirection.FromBothSides:
                // Row 0 is fully lit, and each later row darkens one more column at each edge.
                WipeMath.CloseFromEdges(value, ColumnCount, rows, Brightness, Background, reverse: false);
                break;
        }

        return value;
    }
}

using Calriro.Core.Models;

namespace Calriro.Core.Effects;

/// <summary>Row geometry shared by the four directional wipes.</summary>
internal static class WipeMath
{
    /// <summary>
    /// For edge-based wipes, 7 columns give 4 rows, and the fourth pair is the single middle
    /// column.
    /// </summary>
    public static int RowCount(WipeDirection direction, int columns) =>
        direction is WipeDirection.FromLeft or WipeDirection.FromRight
            ? columns
            : (columns + 1) / 2;

    /// <summary>The display goes dark from the two edges toward the center, one column pair per row.</summary>
    public static void CloseFromEdges(CellMatrix value, int columns, int rowCount, byte open, byte closed, bool reverse)
    {
        var row = new byte[columns];
        for (var i = 0; i < row.Length; i++) row[i] = open;

        for (var edge = 0; edge < rowCount; edge++)
        {
            // The row is written before its pair closes, so the first written row is fully open
            // and each pair shows closed one row later.
            WriteRow(value, reverse ? rowCount - edge - 1 : edge, row);
            row[edge] = closed;
            row[columns - 1 - edge] = closed;
        }
    }

    /// <summary>The opposite motion: the lit area grows from the two edges toward the center.</summary>
    public static void OpenFromEdges(CellMatrix value, int columns, int rowCount, byte lit, byte dark, bool reverse)
    {
        var row = new byte[columns];
        for (var i = 0; i < row.Length; i++) row[i] = dark;

        for (var edge = 0; edge < rowCount; edge++)
        {
            // Lighting before writing means row 0 already shows the outer pair. The reverse branch
            // writes first, so its first written row is all dark.
            if (!reverse)
            {
                row[edge] = lit;
                row[columns - 1 - edge] = lit;
                WriteRow(value, edge, row);
            }
            else
            {
                WriteRow(value, rowCount - edge - 1, row);
                row[edge] = lit;
                row[columns - 1 - edge] = lit;
            }
        }
    }

    /// <summary>
    /// levels.Length sets how many columns are written in that row.
    /// </summary>
    private static void WriteRow(CellMatrix value, int row, byte[] levels)
    {
        for (var c = 0; c < levels.Length; c++)
        {
            value[row, c] = levels[c];
        }
    }
}

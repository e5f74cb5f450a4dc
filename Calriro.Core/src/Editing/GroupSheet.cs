using Calriro.Core.Models;

namespace Calriro.Core.Editing;

/// <summary>A run of rows one value covers in one column.</summary>
public readonly record struct CellSpan(int Column, int Row, int RowCount)
{
    /// <summary>
    /// The end is exclusive: Row 2 with RowCount 3 gives Bottom 5, covering rows 2 to 4.
    /// </summary>
    public int Bottom => Row + RowCount;

    public bool Contains(int column, int row) => column == Column && row >= Row && row < Bottom;

    public bool ContainsRow(int row) => row >= Row && row < Bottom;
}

/// <summary>
/// Editing model of a timetable spreadsheet: the cell grid, the two timing columns
/// (repeat count + delay) and the merged regions. Column 0 holds the repeat counts, column 1
/// the delays; repeat spans and delay spans share one list and are told apart by column.
/// </summary>
public sealed class GroupSheet
{
    public const int RepeatColumn = 0;
    public const int DelayColumn = 1;
    public const int MaxRowCount = 20_000;

    public GroupSheet(int columns)
    {
        Cells = new CellMatrix(0, columns);
        Timing = new CellMatrix(0, 2);
    }

    private GroupSheet(CellMatrix cells, CellMatrix timing, List<CellSpan> spans)
    {
        Cells = cells;
        Timing = timing;
        Spans = spans;
    }

    public CellMatrix Cells { get; private set; }

    public CellMatrix Timing { get; private set; }

    public List<CellSpan> Spans { get; private set; } = new();

    public int RowCount => Cells.RowCount;

    public int ColumnCount => Cells.ColumnCount;

    /// <summary>
    /// The span list is new and CellSpan is a value type, so editing spans in the copy leaves the
    /// original list unchanged.
    /// </summary>
    public GroupSheet Clone() => new(Cells.Clone(), Timing.Clone(), [.. Spans]);

    public void Restore(GroupSheet snapshot)
    {
        // Copies are taken here, so later edits leave the snapshot usable for another restore.
        Cells = snapshot.Cells.Clone();
        Timing = snapshot.Timing.Clone();
        Spans = [.. snapshot.Spans];
    }

    /// <summary>Change the column count of the cell layer.</summary>
    public void SetColumnCount(int columns) => Cells.ColumnCount = columns;

    public void Clear()
    {
        // Keeps the cell column count. The timing layer always has two columns.
        Cells = new CellMatrix(0, Cells.ColumnCount);
        Timing = new CellMatrix(0, 2);
        Spans.Clear();
    }

    /// <summary>Bring the timing layer back to the cell row count. New rows take the defaults (repeat 1, delay 1).</summary>
    public void SyncTimingRows()
    {
        var rows = Cells.RowCount;
        var oldRows = Timing.RowCount;
        if (rows > oldRows)
        {
            Timing.AddRows(rows - oldRows);
            for (var r = oldRows; r < rows; r++)
            {
                Timing[r, RepeatColumn] = 1;
                Timing[r, DelayColumn] = 1;
            }
        }
        else if (rows < oldRows)
        {
            Timing.RemoveLastRows(oldRows - rows);
            // Spans starting past the new end are removed and spans crossing it are cut. Any left
            // with one row are dropped: with 5 rows, a 4-row span at row 3 becomes 2 rows.
            Spans.RemoveAll(s => s.Row >= rows);
            for (var i = 0; i < Spans.Count; i++)
            {
                var s = Spans[i];
                if (s.Bottom > rows) Spans[i] = s with { RowCount = rows - Spans[i].Row };
            }
            Spans.RemoveAll(s => s.RowCount <= 1);
        }
    }

    public void SetTiming(int row, int column, byte value)
    {
        // Grows timing far enough to reach row. Rows added on the way are not given values here.
        if (Timing.RowCount <= row) Timing.AddRows(row - Timing.RowCount + 1);
        Timing[row, column] = value;
    }

    /// <summary>
    /// Matches a span in either timing column, and the first one in list order wins.
    /// </summary>
    public CellSpan? FindSpan(int row)
    {
        foreach (var s in Spans)
        {
            // A span is either a repeat span (column 0) or a delay span (column 1), never both at once.
            if (s.ContainsRow(row) && s.Column is RepeatColumn or DelayColumn) return s;
        }

        return null;
    }

    public CellSpan? FindSpan(int row, int column)
    {
        foreach (var s in Spans)
        {
            if (s.Contains(column, row)) return s;
        }

        return null;
    }

    public void Span(int row, int column, int rowCount)
    {
        // One-row spans are ignored, and so is a start row already covered in that column, so
        // repeating a call adds nothing.
        if (rowCount <= 1 || FindSpan(row, column) is not null) return;
        Spans.Add(new CellSpan(column, row, rowCount));
    }

    public void SplitDelaySpans() => Spans.RemoveAll(s => s.Column == DelayColumn);

    /// <summary>
    /// Drops every span that overlaps the range, including its rows outside it: a span over rows 2
    /// to 7 goes when rows 4 to 5 are cleared.
    /// </summary>
    public void UnSpanRows(int fromRow, int toRowExclusive) =>
        Spans.RemoveAll(s => s.Row < toRowExclusive && s.Bottom > fromRow);

    /// <summary>
    /// Cut every span that runs past <paramref name="fromRow"/> or <paramref name="toRowExclusive"/>
    /// at that boundary instead of dissolving it, so rewriting a block cannot merge it into a
    /// span it used to stand apart from. Returns the number of spans that crossed the range.
    /// </summary>
    public int SplitSpans(int fromRow, int toRowExclusive)
    {
        var crossing = Spans.FindAll(s => s.Row < toRowExclusive && s.Bottom > fromRow);
        if (crossing.Count == 0) return 0;

        Spans.RemoveAll(s => s.Row < toRowExclusive && s.Bottom > fromRow);
        foreach (var s in crossing)
        {
            // A span over rows 2 to 7 cut at 4 and 6 (exclusive) leaves rows 2 to 3 and rows 6 to
            // 7. Pieces of one row are dropped.
            var above = fromRow - s.Row;
            if (above > 1) Spans.Add(s with { RowCount = above });

            var start = Math.Max(s.Row, toRowExclusive);
            var length = s.Bottom - start;
            if (length > 1) Spans.Add(s with { Row = start, RowCount = length });
        }

        return crossing.Count;
    }

    /// <summary>
    /// Clears the spans in both timing columns.
    /// </summary>
    public void UnSpanRow(int row) => Spans.RemoveAll(s => s.ContainsRow(row));

    public void Group(int row, int count, bool groupDelay)
    {
        // Clamps count to the rows left, and a group of one row or less does nothing.
        count = Math.Min(count, Cells.RowCount - row);
        if (count <= 1) return;

        // Existing spans over the range are removed first, so Span's overlap check does not skip
        // the new group.
        UnSpanRows(row, row + count);
        Span(row, RepeatColumn, count);
        if (groupDelay) Span(row, DelayColumn, count);

        // A grouped effect shares one repeat count and, when grouped, one delay.
        var repeat = Timing[row, RepeatColumn] ?? 1;
        var delay = Timing[row, DelayColumn] ?? 1;
        for (var r = row; r < row + count; r++)
        {
            SetTiming(r, RepeatColumn, repeat);
            if (groupDelay) SetTiming(r, DelayColumn, delay);
        }
    }

    /// <summary>The merged block the row belongs to, as (start row, length).</summary>
    public (int Start, int Length) GetBlock(int row)
    {
        // An unspanned row is a block of one row.
        if (FindSpan(row) is not { } span) return (row, 1);
        return (span.Row, span.RowCount);
    }

    /// <summary>Exchange the block at <paramref name="row"/> with its neighbour above or below. Returns the moved block's new range.</summary>
    public (int Start, int Length)? MoveBlock(int row, bool up, bool groupDelay)
    {
        var current = GetBlock(row);
        (int Start, int Length) upper, lower;
        if (up)
        {
            // There is no neighbour above the first block, so null means nothing moved.
            if (current.Start == 0) return null;
            upper = GetBlock(current.Start - 1);
            lower = current;
        }
        else
        {
            // The last block has no neighbour below, so nothing moves.
            if (current.Start + current.Length >= Cells.RowCount) return null;
            upper = current;
            lower = GetBlock(current.Start + current.Length);
        }

        // Cells and timing are swapped alike, so each row keeps its repeat count and delay.
        SwapBlocks(Cells, upper, lower);
        SwapBlocks(Timing, upper, lower);

        // Spans are rebuilt from the block lengths. Delay spans come back only with groupDelay,
        // and one-row blocks get none.
        UnSpanRows(upper.Start, lower.Start + lower.Length);
        SpanBlock(upper.Start, lower.Length, groupDelay);
        SpanBlock(upper.Start + lower.Length, upper.Length, groupDelay);

        // Moving block (5,1) up over block (2,3) returns (2,1), and the other block now covers
        // rows 3 to 5.
        return up ? (upper.Start, lower.Length) : (upper.Start + lower.Length, upper.Length);
    }

    private void SpanBlock(int row, int count, bool groupDelay)
    {
        Span(row, RepeatColumn, count);
        if (groupDelay) Span(row, DelayColumn, count);
    }

    private static void SwapBlocks(CellMatrix matrix, (int Start, int Length) upper, (int Start, int Length) lower)
    {
        // The upper rows are saved first because writing the lower block at upper.Start overwrites
        // them. Lower must start right after upper. Slice bounds are inclusive.
        var saved = matrix.Slice(upper.Start, 0, upper.Start + upper.Length - 1, matrix.ColumnCount - 1);
        matrix.Slice(lower.Start, 0, lower.Start + lower.Length - 1, matrix.ColumnCount - 1)
              .CopyTo(matrix, upper.Start, 0, cropColumn: false);
        saved.CopyTo(matrix, upper.Start + lower.Length, 0, cropColumn: false);
    }

    /// <summary>Delete <paramref name="count"/> rows starting at <paramref name="row"/>, shifting everything below up.</summary>
    public void DeleteRows(int row, int count)
    {
        // Out-of-range or nonpositive requests are ignored, and count is clamped to the rows left.
        if (row < 0 || count <= 0 || row >= Cells.RowCount) return;
        count = Math.Min(count, Cells.RowCount - row);

        // Spans touching the deleted rows are dropped whole before the rows go.
        UnSpanRows(row, row + count);
        RemoveRows(Cells, row, count);
        RemoveRows(Timing, row, count);

        // Spans below the deleted rows move up by count: deleting rows 2 to 3 moves a span at row
        // 6 to row 4.
        for (var i = 0; i < Spans.Count; i++)
        {
            var s = Spans[i];
            if (s.Row >= row + count) Spans[i] = s with { Row = Spans[i].Row - count };
        }

        Cells.RemoveRedundantRows();
        // Runs after the shift, so timing matches the cell rows and spans past the new end are
        // trimmed.
        SyncTimingRows();
    }

    private static void RemoveRows(CellMatrix matrix, int row, int count)
    {
        // Shifts the tail up over the deleted rows, then drops the last rows that are now
        // duplicated.
        if (matrix.RowCount - (row + count) > 0)
        {
            matrix.Slice(row + count, 0, matrix.RowCount - 1, matrix.ColumnCount - 1)
                  .CopyTo(matrix, row, 0, cropColumn: false);
        }

        matrix.RemoveLastRows(count);
    }
}

/*
 * Converts between a GroupModel's list of effects and the GroupSheet editing layers. ToSheet
 * stacks the effects' cell matrices top to bottom, fills each row's repeat and delay timing, and
 * marks multi-row effects as spans. BuildEffects goes the other way: it cuts the sheet back into
 * effects at span boundaries and records the sheet's spans and per-row delays on the model.
 * Because BuildEffects sets SpansSaved, a later ToSheet takes its spans only from GroupSpans.
 */
using Calriro.Core.Models;

namespace Calriro.Core.Editing;

/// <summary>Conversion between timetable models and the spreadsheet's cell + timing layers.</summary>
public static class GroupComposer
{
    /// <summary>
    /// Flatten a model into cells plus the timing columns. Callers normally leave
    /// <paramref name="rowDelays"/> null: per-row delays live in the model.
    /// </summary>
    public static GroupSheet ToSheet(GroupModel model, byte[]? rowDelays = null)
    {
        var sheet = new GroupSheet(model.ColumnCount);
        // Top row of the next effect, since effects are laid out back to back in model order.
        var row = 0;

        foreach (var effect in model.Effects)
        {
            var rows = effect.Value.RowCount;
            for (var r = row; r < row + rows; r++)
            {
                sheet.SetTiming(r, GroupSheet.RepeatColumn, (byte)effect.RepeatCount);
                // A supplied row delay wins while the array still reaches row r; rows past its end
                // fall back to the effect's single Delay.
                var delay = rowDelays is not null && r < rowDelays.Length ? rowDelays[r] : (byte)effect.Delay;
                sheet.SetTiming(r, GroupSheet.DelayColumn, delay);
            }

            // Spans and per-effect delay arrays are applied only when no explicit row delays were
            // passed.
            if (rowDelays is null)
            {
                // With saved spans the loop below supplies them instead; a one-row effect never
                // gets a span, because Span ignores counts below 2.
                if (!model.SpansSaved)
                {
                    sheet.Span(row, GroupSheet.RepeatColumn, rows);
                    if (model.GroupDelay) sheet.Span(row, GroupSheet.DelayColumn, rows);
                }

                // Per-row delays override the uniform delay only up to the shorter of the effect's
                // row count and its Delays array.
                if (!model.GroupDelay && effect.Delays is not null)
                {
                    for (var r = 0; r < rows && r < effect.Delays.Length; r++)
                    {
                        sheet.SetTiming(r + row, GroupSheet.DelayColumn, effect.Delays[r]);
                    }
                }
            }

            effect.Value.CopyTo(sheet.Cells, row, 0, cropColumn: false);
            // Example: effects of 3 and 2 rows occupy rows 0-2 and 3-4.
            row += rows;
        }

        foreach (var span in model.GroupSpans)
        {
            // EndIndex is inclusive, so a span from 3 to 5 covers 3 rows.
            var rows = span.EndIndex - span.StartIndex + 1;
            // Span skips a start that is already spanned in the same column, so a block spanned
            // above is not added twice.
            sheet.Span(span.StartIndex, GroupSheet.RepeatColumn, rows);
            if (model.GroupDelay) sheet.Span(span.StartIndex, GroupSheet.DelayColumn, rows);
        }

        // Matches the timing rows to the cell rows: missing rows get repeat 1 and delay 1, and
        // surplus rows are dropped together with the spans past the end.
        sheet.SyncTimingRows();
        return sheet;
    }

    /// <summary>Fill the model - effects, group spans and row delays - from a complete sheet.</summary>
    public static void BuildEffects(GroupSheet sheet, GroupModel group)
    {
        // An empty sheet gives an empty effect list instead of calling the range overload with
        // toRow -1.
        if (sheet.RowCount > 0)
            BuildEffects(sheet, group, 0, sheet.RowCount - 1);
        else
            group.Effects = new List<EffectModel>();

        group.GroupSpans = CollectGroupSpans(sheet);
        // Makes ToSheet rebuild spans from GroupSpans rather than from effect boundaries.
        group.SpansSaved = true;
        var delays = new byte[sheet.Timing.RowCount];
        // Empty delay cells read as 1, the same default that SyncTimingRows writes.
        for (var r = 0; r < delays.Length; r++) delays[r] = sheet.Timing[r, GroupSheet.DelayColumn] ?? 1;
        group.Delays = delays;
    }

    /// <summary>
    /// Rebuild the model's effects from a row range. Every spanned block becomes one effect,
    /// and runs of unspanned rows are kept together as one single-play effect.
    /// </summary>
    public static void BuildEffects(GroupSheet sheet, GroupModel group, int fromRow, int toRow)
    {
        var effects = new List<EffectModel>();
        var cells = sheet.Cells;
        var timing = sheet.Timing;
        var columns = group.ColumnCount;
        // Last consumed row; each iteration sees it as i - 1, so row + 1 is the current block's
        // first row.
        var row = fromRow - 1;

        // The open run of unspanned rows with its copied rows and delays; it is null when no run
        // is open.
        EffectModel? loose = null;
        List<byte?[]>? looseRows = null;
        List<byte>? looseDelays = null;

        void CloseLoose()
        {
            if (loose is null) return;
            // Row-major layout: row r starts at r * columns in Data.
            var value = new CellMatrix(looseRows!.Count, columns);
            for (var r = 0; r < looseRows.Count; r++)
                Array.Copy(looseRows[r], 0, value.Data, r * columns, columns);
            loose.Value = value;
            if (!group.GroupDelay) loose.Delays = looseDelays!.ToArray();
            // Clearing it makes the next unspanned row start a new effect.
            loose = null;
        }

        // Example: rows 0-1 unspanned, 2-4 spanned and 5 unspanned give HU 1 (2 rows, repeat 1),
        // HU 2 (3 rows) and HU 3 (1 row).
        for (var i = fromRow; i <= toRow; i++)
        {
            var span = sheet.FindSpan(i);
            // Unspanned rows play once, whatever their repeat cell holds.
            var repeat = span is null ? (byte)1 : timing[i, GroupSheet.RepeatColumn] ?? 1;
            var delay = timing[i, GroupSheet.DelayColumn] ?? 1;

            if (span is { } s)
            {
                // A span ends any open run, so the rows on its two sides never merge.
                CloseLoose();
                var rows = s.RowCount;
                // Skips past the block; a 3-row span found at row 2 sets i to 4, so the next
                // iteration reads row 5.
                i += rows - 1;

                // Names follow position, so the third effect is HU 3.
                var effect = new EffectModel(columns)
                {
                    Delay = delay,
                    RepeatCount = repeat,
                    DelaySwitchEffect = 0,
                    EffectName = "HU " + (effects.Count + 1),
                };
                cells.WriteTo(effect.Value, row + 1, 0, rows);
                // With separate delays each row keeps its own delay; otherwise only the first
                // row's Delay survives.
                if (!group.GroupDelay)
                {
                    effect.Delays = new byte[rows];
                    for (var r = 0; r < rows; r++) effect.Delays[r] = timing[row + 1 + r, GroupSheet.DelayColumn] ?? 1;
                }
                effects.Add(effect);
                row = i;
                continue;
            }

            row = i;
            if (loose is null)
            {
                // First unspanned row of this run - only the first row's values are used.
                loose = new EffectModel(columns)
                {
                    RepeatCount = repeat,
                    Delay = delay,
                    EffectName = "HU " + (effects.Count + 1),
                };
                // Added now so it stays ahead of later blocks; CloseLoose fills its cells.
                effects.Add(loose);
                looseRows = [];
                looseDelays = [];
            }

            var values = new byte?[columns];
            // Copies at most the narrower width, so if the sheet has fewer columns the remaining
            // entries stay null.
            Array.Copy(cells.Data, i * cells.ColumnCount, values, 0, Math.Min(columns, cells.ColumnCount));
            looseRows!.Add(values);
            looseDelays!.Add(delay);
        }

        // Flushes a run that reaches toRow; without this the last loose effect would get none of
        // its collected rows.
        CloseLoose();
        group.Effects = effects;
    }

    /// <summary>
    /// Every repeat span, top to bottom, as a group span carrying its repeat count.
    /// </summary>
    public static List<GroupSpan> CollectGroupSpans(GroupSheet sheet) =>
        sheet.Spans.Where(s => s.Column == GroupSheet.RepeatColumn)
             .OrderBy(s => s.Row)
             .Select(s => new GroupSpan(s.Row, s.Bottom - 1) { Repeat = sheet.Timing[s.Row, GroupSheet.RepeatColumn] ?? 1 })
             .ToList();
}

/*
 * Checks group editing in the main window. Covered are adding and removing groups and how a column
 * count shifts later groups, typing with copy, paste, delete, undo and redo, the cell menu
 * commands, and the timing grid's block commands. Commands are called by handler name through
 * Ui.Handler after a selection is set on the cell or timing grid, because each command acts on the
 * current selection. Expected values follow from the blocks typed at the start of each test.
 */
using Calriro.Controls;
using Calriro.Core.Editing;

namespace Calriro.Tests.App;

public class GroupTests
{
    [Fact]
    public void AddAndRemoveAGroupAndChangeItsPortCount()
    {
        Ui.Run(() =>
        {
            var main = new Main();
            Ui.Handler(main.Form, "btnAddGroup_Click");
            Assert.Equal(2, main.Editors.Count);
            Assert.Same(main.Editors[1], main.Active);
            // A new group starts right after the first group's eight columns.
            Assert.Equal(8, main.Editors[1].StartColumn);

            // Widening the first group to 12 resizes its model and sheet and moves the second
            // group's start to 12.
            Ui.Field<SingleStepNumericUpDown>(main.Editors[0], "numChannels").Value = 12;
            Assert.Equal(12, main.Editors[0].Model.ColumnCount);
            Assert.Equal(12, Main.Sheet(main.Editors[0]).ColumnCount);
            Assert.Equal(12, main.Editors[1].StartColumn);

            // With the first group gone, the remaining group starts at column 0.
            Ui.Handler(main.Editors[0], "btnRemove_Click");
            Assert.Single(main.Editors);
            Assert.Equal(0, main.Editors[0].StartColumn);
            main.Close();
        });
    }

    [Fact]
    public void TypeDeleteCopyPasteUndoAndRedoCells()
    {
        Ui.Run(() =>
        {
            var main = new Main();
            var editor = main.Active;
            var sheet = () => Main.Sheet(editor);
            // Typing 1 then 2 into each cell of the 3-by-2 block leaves 12, with one timing row
            // per sheet row.
            main.Type(new Rectangle(0, 0, 3, 2), Keys.D1, Keys.D2);
            Assert.Equal((byte?)12, sheet().Cells[1, 2]);
            Assert.Equal(2, sheet().Timing.RowCount);

            Ui.Handler(editor, "mnuCopy_Click");
            // Rectangle(4, 2, 1, 1) is column 4, row 2. Pasting the 3-by-2 copy there fills
            // columns 4 to 6 and rows 2 to 3, so [3, 6] holds 12 and the sheet grows to 4 rows.
            Main.Cells(editor).Select(new Rectangle(4, 2, 1, 1));
            Ui.Handler(editor, "mnuPaste_Click");
            Assert.Equal((byte?)12, sheet().Cells[3, 6]);
            Assert.Equal(4, sheet().RowCount);

            // Delete empties the pasted block, and the empty rows at the end go with it.
            Main.Cells(editor).Select(new Rectangle(4, 2, 3, 2));
            Ui.Key(Main.Cells(editor), Keys.Delete);
            Assert.Equal(2, sheet().RowCount);

            // Undo brings the deleted block back, and redo removes it and its rows again.
            Ui.Key(main.Form, Keys.Control | Keys.Z);
            Assert.Equal((byte?)12, sheet().Cells[3, 6]);
            Ui.Key(main.Form, Keys.Control | Keys.Y);
            Assert.Equal(2, sheet().RowCount);

            // The channel count is no edit to undo: the cells keep the new count.
            Ui.Field<SingleStepNumericUpDown>(editor, "numChannels").Value = 10;
            Ui.Key(main.Form, Keys.Control | Keys.Z);
            Assert.Equal(10, sheet().ColumnCount);
            main.Close();
        });
    }

    [Fact]
    public void CellMenus()
    {
        Ui.Run(() =>
        {
            var main = new Main();
            var editor = main.Active;
            var grid = Main.Cells(editor);
            var sheet = Main.Sheet(editor);
            main.Type(new Rectangle(0, 0, 8, 4), Keys.D9);
            // Row 0 now reads 1, 9, 9, and the inversions below follow from those values.
            main.Type(new Rectangle(0, 0, 1, 1), Keys.D1);

            // Preview a selection: a window with one strip that plays the selected rows.
            Form? preview = null;
            var strips = 0;
            using (Ui.Answer(f => { preview = f; strips = Ui.All(f).OfType<DemoStrip>().Count(); Ui.Key(f, Keys.Escape); }))
            {
                grid.Select(new Rectangle(0, 0, 8, 2));
                Ui.Handler(editor, "mnuPreview_Click");
            }
            Assert.IsType<Calriro.Forms.PreviewForm>(preview);
            Assert.Equal(1, strips);

            // The input dialog has one number box; its value goes into the selected cell [3, 7].
            using (Ui.Answer(f => { Ui.All(f).OfType<NumericUpDown>().Single().Value = 4; Ui.Click("OK")(f); }))
            {
                grid.Select(new Rectangle(7, 3, 1, 1));
                Ui.Handler(editor, "mnuInput_Click");
            }
            Assert.Equal((byte?)4, sheet.Cells[3, 7]);

            using (Ui.Answer(f => { Ui.All(f).OfType<NumericUpDown>().Single().Value = 50; Ui.Click("OK")(f); }))
                Ui.Handler(editor, "mnuGoto_Click");
            // Goto 50 scrolls so the zero-based row 49 is the first one visible.
            Assert.Equal(49, grid.FirstVisibleRow);
            grid.FirstVisibleRow = 0;

            grid.Select(new Rectangle(0, 0, 2, 1));
            // Inverting takes each level from 15: 1 becomes 14 and 9 becomes 6.
            Ui.Handler(editor, "mnuInvert_Click");
            Assert.Equal(new byte?[] { 14, 6, 9 }, sheet.Cells.GetRow(0).Take(3));
            Ui.Handler(editor, "mnuFlipHorizontal_Click");
            Assert.Equal(new byte?[] { 6, 14, 9 }, sheet.Cells.GetRow(0).Take(3));
            grid.Select(new Rectangle(7, 2, 1, 2));
            // Rows 2 and 3 of column 7 held 9 and the 4 from the input dialog; the flip swaps
            // them.
            Ui.Handler(editor, "mnuFlipVertical_Click");
            Assert.Equal((byte?)4, sheet.Cells[2, 7]);
            Assert.Equal((byte?)9, sheet.Cells[3, 7]);
            // Rotate builds a square from the first selected row, each row shifted one more.
            grid.Select(new Rectangle(0, 0, 3, 1));
            Ui.Handler(editor, "mnuRotate_Click");
            // The first selected row 6, 14, 9 reappears on row 1 shifted right by one, giving 9,
            // 6, 14.
            Assert.Equal(new byte?[] { 9, 6, 14 }, sheet.Cells.GetRow(1).Take(3));

            grid.Select(new Rectangle(0, 3, 8, 1));
            // Deleting row 3 leaves three rows.
            Ui.Handler(editor, "mnuDeleteRows_Click");
            Assert.Equal(3, sheet.RowCount);
            main.Close();
        });
    }

    [Fact]
    public void TimingMenus()
    {
        Ui.Run(() =>
        {
            var main = new Main();
            var editor = main.Active;
            var timing = Main.Timing(editor);
            // Rows 0 to 2 hold 5 and row 3 holds 7, so the row of 7s can be tracked as blocks
            // move.
            main.Type(new Rectangle(0, 0, 8, 3), Keys.D5);
            main.Type(new Rectangle(0, 3, 8, 1), Keys.D7);
            GroupSheet Sheet() => Main.Sheet(editor);

            timing.Select(new Rectangle(0, 0, 1, 3));
            Ui.Handler(editor, "mnuMerge_Click");
            // GetBlock gives the start and row count of the block holding the row, here rows 0 to
            // 2.
            Assert.Equal((0, 3), Sheet().GetBlock(1));

            // The one-row block below moves above the merged block, which stays merged.
            timing.Select(new Rectangle(0, 3, 1, 1));
            Ui.Handler(editor, "mnuMoveUp_Click");
            Assert.Equal((byte?)7, Sheet().Cells[0, 0]);
            Assert.Equal((1, 3), Sheet().GetBlock(2));
            timing.Select(new Rectangle(0, 0, 1, 1));
            // The one-row block at the top moves below the three-row block, back to row 3.
            Ui.Handler(editor, "mnuMoveDown_Click");
            Assert.Equal((byte?)7, Sheet().Cells[3, 0]);

            timing.Select(new Rectangle(0, 0, 1, 3));
            Ui.Handler(editor, "mnuUnmerge_Click");
            // After unmerging, row 1 is a block of its own.
            Assert.Equal((1, 1), Sheet().GetBlock(1));

            timing.Select(new Rectangle(0, 0, 1, 3));
            Ui.Handler(editor, "mnuMerge_Click");
            timing.Select(new Rectangle(0, 1, 1, 1));
            // Deleting the block that holds row 1 removes all three merged rows, leaving only the
            // row of 7s.
            Ui.Handler(editor, "mnuDeleteBlock_Click");
            Assert.Equal(1, Sheet().RowCount);
            Assert.Equal((byte?)7, Sheet().Cells[0, 0]);
            main.Close();
        });
    }
}

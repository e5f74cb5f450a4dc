/*
 * Drives the main window through the Ui helpers to check how built-in effects go into the active
 * group's sheet over the selected cells. The first test inserts one effect by double-click. It
 * then inserts a second through the properties card with an edited delay, and filters the list
 * through the search box. The second test checks that without a selection nothing is inserted and
 * a toast is shown instead. Each test runs inside Ui.Run and closes the Main it made.
 */
using System.Reflection;
using Calriro.Controls;
using Calriro.Core.Editing;

namespace Calriro.Tests.App;

public class EffectTests
{
    [Fact]
    public void InsertABuiltInEffectByDoubleClickAndWithEditedParameters()
    {
        Ui.Run(() =>
        {
            var main = new Main();
            var sheet = Main.Sheet(main.Active);
            var effects = Ui.Field<EffectListView>(main.Form, "effectList");
            var list = Ui.Field<ListBox>(effects, "_list");
            // The 8-by-1 selection at the origin sets where the effect starts and how many columns
            // it fills, so the last cell of the 16-row ramp is [15, 7].
            Main.Cells(main.Active).Select(new Rectangle(0, 0, 8, 1));

            list.SelectedIndex = 0; // 1. Sáng dần: 16 rows from 0 to 15
            // OnDoubleClick is protected, so it is raised through Ui.Protected.
            Ui.Protected(list, "OnDoubleClick", EventArgs.Empty);
            Assert.Equal(16, sheet.RowCount);
            Assert.Equal((byte?)0, sheet.Cells[0, 0]);
            Assert.Equal((byte?)15, sheet.Cells[15, 7]);

            // A right click on 2. Tối dần opens its properties; the delay set there goes in with it.
            Ui.Protected(list, "OnMouseUp", new MouseEventArgs(MouseButtons.Right, 1, 5, list.GetItemRectangle(1).Top + 2, 0));
            var card = Ui.Field<PopupCard>(main.Form, "pnlProperties");
            Assert.True(card.Visible);
            Assert.StartsWith("2. ", card.Title);
            var properties = Ui.Field<PropertyEditor>(main.Form, "propertyEditor");
            // Each NumericUpDown in the editor carries the PropertyInfo it edits in its Tag, so
            // the delay box is found by property name.
            var delay = Ui.All(properties).OfType<NumericUpDown>().Single(b => ((PropertyInfo)b.Tag!).Name == "Delay");
            Assert.Equal(255, delay.Maximum);
            delay.Value = 7;
            Ui.Handler(main.Form, "btnInsertEffect_Click");
            Assert.False(card.Visible);
            // The second effect is appended below the first 16 rows, so the sheet doubles to 32.
            Assert.Equal(32, sheet.RowCount);
            Assert.Equal((byte?)15, sheet.Cells[16, 0]);
            // Row 16 is the first row of the inserted effect, and the 7 from the card lands in its
            // timing delay column.
            Assert.Equal((byte?)7, sheet.Timing[16, GroupSheet.DelayColumn]);

            // Ctrl+F goes to the search box, which filters the list.
            Ui.Key(main.Form, Keys.Control | Keys.F);
            var search = Ui.Field<TextBox>(effects, "_search");
            search.Text = "tối dần";
            // The lower-case query still leaves exactly "2. Tối dần", so the filter ignores case
            // here.
            Assert.Equal("2. Tối dần", Assert.Single(list.Items.Cast<EffectListItem>()).ToString());
            main.Close();
        });
    }

    [Fact]
    public void NothingIsInsertedWithoutASelection()
    {
        Ui.Run(() =>
        {
            var main = new Main();
            var list = Ui.Field<ListBox>(Ui.Field<EffectListView>(main.Form, "effectList"), "_list");
            // With nothing selected, the double-click on item 3 must leave the sheet with no rows
            // and show the toast asserted below.
            Main.Cells(main.Active).ClearSelection();
            list.SelectedIndex = 3;
            Ui.Protected(list, "OnDoubleClick", EventArgs.Empty);
            Assert.Equal(0, Main.Sheet(main.Active).RowCount);
            Assert.Contains("Chọn vùng cần chèn trên bảng dữ liệu trước", Ui.Toasts());
            main.Close();
        });
    }
}

/*
 * Exercises the file, library and settings paths of the app end to end. Covered paths include
 * group copy, paste, save, open and clear, the all-groups preview, and project new, save and open.
 * Also covered are V6 projects given to the constructor, including an unreadable one, session
 * restore, the effect library, kept settings, and the update check. Dialogs are answered by
 * handlers passed to Ui.Answer, which receive the opened form, so each using scope wraps just the
 * handler call that raises the dialog. Test files go to the temp folder through Temp.
 * SettingsAreKept writes the real config and puts the earlier one back in its finally block.
 */
using Calriro.Controls;
using Calriro.Core.Editing;
using Calriro.Core.Storage;
using Calriro.Forms;
using Calriro.Services;

namespace Calriro.Tests.App;

public class FileTests
{
    /// <summary>
    /// Deletes any file left at the temp path before returning it, so an old file cannot make
    /// File.Exists or a load pass. File.Delete does nothing when the file is absent.
    /// </summary>
    private static string Temp(string name)
    {
        var path = Path.Combine(Path.GetTempPath(), name);
        File.Delete(path);
        return path;
    }

    [Fact]
    public void GroupMenuCopiesPastesSavesOpensAndClears()
    {
        Ui.Run(() =>
        {
            var main = new Main();
            // Typing 3 over an 8-by-2 block fills two rows, so [1, 7] is the last typed cell.
            main.Type(new Rectangle(0, 0, 8, 2), Keys.D3);
            var first = main.Active;
            Ui.Handler(first, "mnuGroupCopy_Click");
            Ui.Handler(main.Form, "btnAddGroup_Click");
            var second = main.Active;
            // btnAddGroup_Click made the new group Active, so the paste lands in the second group
            // and not the copied one.
            Ui.Handler(second, "mnuGroupPaste_Click");
            Assert.Equal((byte?)3, Main.Sheet(second).Cells[1, 7]);

            var path = Temp("calriro-test.grd");
            using (Ui.Answer(Ui.File(path))) Ui.Handler(first, "mnuGroupSave_Click");
            Assert.True(File.Exists(path));
            Ui.Handler(first, "mnuGroupClear_Click");
            Assert.Equal(0, Main.Sheet(first).RowCount);
            // The file saved before the clear brings back both rows and the 3 in the last cell.
            using (Ui.Answer(Ui.File(path))) Ui.Handler(first, "mnuGroupOpen_Click");
            Assert.Equal(2, Main.Sheet(first).RowCount);
            Assert.Equal((byte?)3, Main.Sheet(first).Cells[1, 7]);
            main.Close();
        });
    }

    [Fact]
    public void PreviewAllPlaysZoomsAndCloses()
    {
        Ui.Run(() =>
        {
            var main = new Main();
            // Every group needs data first.
            Ui.Key(main.Form, Keys.D);
            Assert.Contains("Mọi nhóm cần có dữ liệu trước khi xem thử", Ui.Toasts());

            main.Type(new Rectangle(0, 0, 8, 2), Keys.D9);
            var widths = new List<int>();
            byte?[]? shown = null;
            // Runs when the preview form opens: Ui.Pump(200) lets it play before the strip is
            // read. F3 must widen the strip and F2 bring it back to the first width, then Escape
            // closes it.
            using (Ui.Answer(f =>
            {
                Ui.Pump(200);
                var strip = Ui.All(f).OfType<DemoStrip>().Single();
                shown = strip.Row;
                widths.Add(strip.Width);
                Ui.Key(f, Keys.F3);
                widths.Add(strip.Width);
                Ui.Key(f, Keys.F2);
                widths.Add(strip.Width);
                Ui.Key(f, Keys.Escape);
            }))
                Ui.Key(main.Form, Keys.D);
            // Every typed cell holds 9, so the shown row is eight 9s.
            Assert.Equal(Enumerable.Repeat((byte?)9, 8), shown);
            Assert.True(widths[1] > widths[0]);
            Assert.Equal(widths[0], widths[2]);
            main.Close();
        });
    }

    [Fact]
    public void NewOpenAndSaveAProject()
    {
        Ui.Run(() =>
        {
            var main = new Main();
            main.Type(new Rectangle(0, 0, 8, 2), Keys.D6);
            Ui.Handler(main.Form, "btnAddGroup_Click");
            var path = Temp("calriro-test.Ledv8");
            using (Ui.Answer(Ui.File(path))) Ui.Handler(main.Form, "btnSave_Click");
            // Two groups were saved, so the project file loads back as two.
            Assert.Equal(2, ProjectSerializer.LoadProject(path).Count);

            // Answering Yes to the new-project prompt leaves one editor with an empty sheet.
            using (Ui.Answer(Ui.Click("Yes"))) Ui.Handler(main.Form, "btnNew_Click");
            Assert.Equal(0, Main.Sheet(Assert.Single(main.Editors)).RowCount);

            using (Ui.Answer(Ui.File(path))) Ui.Handler(main.Form, "btnOpen_Click");
            Assert.Equal(2, main.Editors.Count);
            Assert.Equal((byte?)6, Main.Sheet(main.Editors[0]).Cells[1, 7]);
            main.Close();
        });
    }

    [Fact]
    public void AV6ProjectOpensFromTheCommandLine()
    {
        var path = Temp("calriro-test.l4u");
        // The JSON is passed through XorCipher.Apply with V6Key to make the file. Its six values
        // fill a three-column sheet row by row, so [1, 2] holds the sixth value 6, and the second
        // Delay entry 9 becomes row 1's delay.
        File.WriteAllText(path, XorCipher.Apply(
            "{\"GroupCount\":1,\"Data\":[{\"SoCot\":3,\"SoHang\":2,\"Value\":[1,2,3,4,5,6],\"Delay\":[4,9]}]}", XorCipher.V6Key));
        Ui.Run(() =>
        {
            var main = new Main(path);
            var sheet = Main.Sheet(Assert.Single(main.Editors));
            Assert.Equal(3, sheet.ColumnCount);
            Assert.Equal((byte?)6, sheet.Cells[1, 2]);
            Assert.Equal((byte?)9, sheet.Timing[1, GroupSheet.DelayColumn]);
            main.Close();
        });
    }

    [Fact]
    public void AnUnreadableV6ProjectIsReported()
    {
        var path = Temp("calriro-broken.l4u");
        // Plain text does not decode as a V6 project, yet the window must still open with one
        // editor and report the failure.
        File.WriteAllText(path, "not a project");
        Ui.Run(() =>
        {
            var text = "";
            // The Main constructor raises the message box, so it is built inside the Answer scope;
            // the box's text is captured before OK closes it.
            using (Ui.Answer(f => { text = Ui.MessageText(f); Ui.Click("OK")(f); }))
            {
                var main = new Main(path);
                Assert.Single(main.Editors);
                main.Close();
            }
            Assert.Contains("Dữ liệu không đọc được", text);
        });
    }

    [Fact]
    public void WorkIsKeptAcrossARestart()
    {
        Ui.Run(() =>
        {
            var main = new Main();
            main.Type(new Rectangle(0, 0, 4, 3), Keys.D8);
            main.Close();
            // Only this Main passes keepSession: true, so it reloads the 4-by-3 block of 8s typed
            // before the close: three rows, with [2, 3] the last typed cell.
            var again = new Main(keepSession: true);
            var sheet = Main.Sheet(Assert.Single(again.Editors));
            Assert.Equal(3, sheet.RowCount);
            Assert.Equal((byte?)8, sheet.Cells[2, 3]);
            again.Close();
        });
    }

    [Fact]
    public void LibraryAddImportUseClearAndRemove()
    {
        // A random six-character suffix keeps the collection name from matching one left by an
        // earlier run.
        var name = "Thử " + Guid.NewGuid().ToString("N").Substring(0, 6);
        Ui.Run(() =>
        {
            var main = new Main();
            main.Type(new Rectangle(0, 0, 8, 2), Keys.D4);
            var grd = Temp("calriro-library.grd");
            using (Ui.Answer(Ui.File(grd))) Ui.Handler(main.Active, "mnuGroupSave_Click");
            // Re-reads the library panel each time it is called, since import and clear change its
            // entries.
            var entries = () => Ui.Field<FlowLayoutPanel>(main.Form, "flowLibrary").Controls.OfType<ListEntry>().ToList();

            // The add-folder dialog holds one text box; the name typed there becomes the selected
            // collection.
            using (Ui.Answer(f => { Ui.All(f).OfType<TextBox>().Single().Text = name; Ui.Click("OK")(f); }))
                Ui.Handler(main.Form, "mnuLibAddFolder_Click");
            Assert.Equal(name, Ui.Field<DropDownList>(main.Form, "cbxLibrary").SelectedItem);

            using (Ui.Answer(Ui.File(grd))) Ui.Handler(main.Form, "mnuLibImport_Click");
            var entry = Assert.Single(entries());
            Assert.Equal("calriro-library", entry.Text);
            // Double-clicking the entry adds its group as a second editor holding the saved 4s.
            Ui.Protected(entry, "OnDoubleClick", EventArgs.Empty);
            Assert.Equal(2, main.Editors.Count);
            Assert.Equal((byte?)4, Main.Sheet(main.Editors[1]).Cells[1, 7]);

            // A collection that still holds effects is not removed.
            using (Ui.Answer(Ui.Click("Yes"))) Ui.Handler(main.Form, "mnuLibRemove_Click");
            Assert.Contains(name, EffectLibrary.GetCollections());
            // Once the clear empties the collection, the same remove call below takes it out of
            // EffectLibrary.
            using (Ui.Answer(Ui.Click("Yes"))) Ui.Handler(main.Form, "mnuLibClear_Click");
            Assert.Empty(entries());
            using (Ui.Answer(Ui.Click("Yes"))) Ui.Handler(main.Form, "mnuLibRemove_Click");
            Assert.DoesNotContain(name, EffectLibrary.GetCollections());
            main.Close();
        });
    }

    [Fact]
    public void SettingsAreKept()
    {
        // The loaded config is kept so the finally block can write it back after the test flips a
        // setting.
        var saved = AppSettings.LoadConfig(out _);
        try
        {
            Ui.Run(() =>
            {
                var main = new Main();
                using (Ui.Answer(f =>
                {
                    ((CheckBox)Ui.All(f).Single(c => c.Name == "chkShowLibrary")).Checked = !saved.ShowLibrary;
                    Ui.Click("OK")(f);
                }))
                    Ui.Handler(main.Form, "btnSettings_Click");
                main.Close();
                var again = new Main();
                Assert.Equal(!saved.ShowLibrary, Ui.Field<Panel>(again.Form, "pnlLibrary").Visible);
                again.Close();
            });
        }
        finally
        {
            AppSettings.SaveConfig(saved);
        }
    }

    [Theory]
    [InlineData("9.0.0", "Đã có phiên bản mới: V9.0.0")]
    [InlineData("8.0.0", "Bạn đang dùng phiên bản mới nhất")]
    [InlineData(null, "Không kiểm tra được cập nhật")]
    public void UpdateCheckAgainstItsStandIn(string? served, string told)
    {
        Ui.Run(() =>
        {
            var main = new Main();
            // With served null no server is made, and the using declaration accepts null, so the
            // check fails and the third message is expected.
            using var server = served is null ? null : StandIns.UpdateServer(served);
            var text = "";
            // The two handlers are taken in the order the forms open. The first clicks the check
            // button in the settings form. The second reads the result message, closes it and
            // cancels the still-open SettingsForm.
            using (Ui.Answer(
                f => Ui.Click("Kiểm tra cập nhật")(f),
                f =>
                {
                    text = Ui.MessageText(f);
                    Ui.Click("OK")(f);
                    Ui.Click("Huỷ")(Application.OpenForms.OfType<SettingsForm>().Single());
                }))
                Ui.Handler(main.Form, "btnSettings_Click");
            Assert.Contains(told, text);
            main.Close();
        });
    }
}

using Calriro.Controls;
using Calriro.Core.Hardware;
using Calriro.Core.Models;
using Calriro.Core.Protocol;
using Calriro.Forms;
using Calriro.Services;

namespace Calriro.Tests.App;

/// <summary>The board jobs, run against the board stand-in (stubs/board).</summary>
public class BoardTests
{
    private static Main WithProgram()
    {
        var main = new Main();
        main.Type(new Rectangle(0, 0, 8, 3), Keys.D9);
        main.Type(new Rectangle(0, 3, 5, 2), Keys.D4);
        Ui.Handler(main.Form, "btnAddGroup_Click");
        Ui.Field<SingleStepNumericUpDown>(main.Active, "numChannels").Value = 3;
        main.Type(new Rectangle(0, 0, 3, 2), Keys.D1, Keys.D2);
        return main;
    }

    /// <summary>Presses T and waits for the transfer window to close.</summary>
    private static void Send(Main main, params Action<Form>[] answers)
    {
        // The transfer window is the first dialog; it works by itself.
        using (Ui.Answer([_ => { }, .. answers])) Ui.Key(main.Form, Keys.T);
        Ui.Until(() => Ui.Toasts().Any(t => t.StartsWith("Thành công")), what: "the success notice");
    }

    /// <summary>Presses the read-out button, confirms, and waits for its notice.</summary>
    private static string ReadOut(Main main)
    {
        Ui.CloseToasts();
        using (Ui.Answer(Ui.Click("Yes"))) Ui.Handler(main.Form, "btnReadOut_Click");
        Ui.Until(() => Ui.Toasts().Count > 0, 15000, "the read-out notice");
        return Ui.Toasts().Single();
    }

    [Fact]
    public void AProgramSentAsV82ReadsBackIntoTheSameGroups()
    {
        using var board = StandIns.Board();
        Ui.Run(() =>
        {
            var main = WithProgram();
            Send(main);
            var sent = main.Editors.Select(e => e.Model).ToList();
            var cells = main.Editors.Select(e => Main.Sheet(e).Cells.Data).ToList();

            Assert.StartsWith("Đã đọc lại chương trình từ mạch", ReadOut(main));
            Assert.NotSame(sent[0], main.Editors[0].Model);
            Assert.Equal(cells, main.Editors.Select(e => Main.Sheet(e).Cells.Data));
            Assert.Equal(new[] { 0, 8 }, main.Editors.Select(e => e.StartColumn));
            // The port map comes from the board's ROM: one port a channel, in order.
            var map = Ui.Field<PortMap>(main.Form, "_portMap");
            Assert.Equal(11, map.ChannelCount);
            Assert.Equal(Enumerable.Range(0, 11).Select(i => (byte)i), map.ToMapData().Take(11));
            main.Close();
        });
    }

    [Fact]
    public void ReadBackIsRefusedWhenTheProgramWasSentLocked()
    {
        using var board = StandIns.Board();
        Ui.Run(() =>
        {
            var main = WithProgram();
            Ui.Field<AppConfig>(main.Form, "_config").LockReadBack = true;
            Send(main);
            Assert.Contains("Đã khoá đọc lại chương trình", Ui.Toasts().Single());
            Assert.Equal("Chương trình bị khoá đọc lại", ReadOut(main));
            Assert.Equal((byte?)12, Main.Sheet(main.Editors[1]).Cells[1, 2]);
            main.Close();
        });
    }

    [Fact]
    public void ABlankBoardHasNoProgram()
    {
        using var board = StandIns.Board();
        Ui.Run(() =>
        {
            var main = WithProgram();
            Assert.Equal("Mạch chưa có chương trình", ReadOut(main));
            Assert.Equal(2, main.Editors.Count);
            main.Close();
        });
    }

    [Fact]
    public void NoBoardIsReported()
    {
        Ui.Run(() =>
        {
            var main = WithProgram();
            Assert.Equal("Không thấy mạch", ReadOut(main));
            main.Close();
        });
    }

    [Fact]
    public void HardwareInfoIsShown()
    {
        using var board = StandIns.Board("--model V80");
        Ui.Run(() =>
        {
            var main = new Main();
            var shown = new Dictionary<string, string>();
            using (Ui.Answer(f =>
            {
                foreach (var label in Ui.All(f).OfType<Label>().Where(l => l.Name.StartsWith("lbl"))) shown[label.Name] = label.Text;
                Ui.Click("OK")(f);
            }))
            {
                Ui.Handler(main.Form, "btnHardwareInfo_Click");
                Ui.Until(() => shown.Count > 0, what: "the hardware information");
            }
            Assert.Equal("110", shown["lblChannelMax"]);
            Assert.Equal("32 KB — đã dùng 0.0 KB", shown["lblFlashSize"]);
            Assert.Equal("5", shown["lblGroupMax"]);
            Assert.Equal("Mở", shown["lblLock"]);
            Assert.Equal("Calriro V8.0", shown["lblSoftware"]);
            Assert.Equal("2.1", shown["lblFirmware"]);
            Assert.Equal("Không (chạy trễ chung)", shown["lblRowDelay"]);
            main.Close();
        });
    }

    [Fact]
    public void ThePortMapIsWrittenAndReadBack()
    {
        using var board = StandIns.Board();
        Ui.Run(() =>
        {
            var main = new Main();
            PortMap? inDialog = null;
            using (Ui.Answer(f =>
            {
                var source = Ui.Field<PortMapGrid>(f, "gridSource");
                var target = Ui.Field<PortMapGrid>(f, "gridTarget");
                // Port 9, the first of the source, is dragged onto channel 2. Mono releases it left
                // of the source grid with the right X but a Y of -1.
                var cell = source.CellSize;
                Ui.Protected(source, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, cell / 2, cell / 2, 0));
                Cursor.Position = target.PointToScreen(new Point(cell + cell / 2, cell / 2));
                var drop = source.PointToClient(Cursor.Position);
                Ui.Protected(source, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, drop.X, -1, 0));
                Assert.Equal((byte?)9, target.Data[1, 1]);

                Ui.Handler(f, "btnWriteDevice_Click");
                Ui.Until(() => Ui.Toasts().Contains("Đã ghi cấu hình xuống mạch"), what: "the write");
                Ui.Handler(f, "btnReset_Click");
                Assert.Null(target.Data[1, 1]);
                Ui.Handler(f, "btnReadDevice_Click");
                Ui.Until(() => target.Data[1, 1] == 9, what: "the map read from the board");
                inDialog = Ui.Field<PortMap>(f, "_map").Clone();
                Ui.Handler(f, "btnSave_Click");
            }))
                Ui.Handler(main.Form, "btnConfig_Click");
            var map = Ui.Field<PortMap>(main.Form, "_portMap");
            Assert.Equal(new byte[] { 1, 2, 1, 1, 1, 1, 1, 1 }, map.Header);
            Assert.Equal(inDialog!.ToMapData(), map.ToMapData());
            Assert.Equal(1, map.ToMapData()[8]);

            // A group added or removed changes the channel count, so the map no longer applies.
            Ui.Key(main.Form, Keys.Control | Keys.G);
            Assert.Null(Ui.Field<PortMap?>(main.Form, "_portMap"));
            using (Ui.Answer(f => Ui.Handler(f, "btnSave_Click"))) Ui.Handler(main.Form, "btnConfig_Click");
            Ui.Handler(main.Editors[1], "btnRemove_Click");
            Assert.Null(Ui.Field<PortMap?>(main.Form, "_portMap"));
            main.Close();
        });
    }

    [Fact]
    public void SpeedAndBrightnessArePushedToThePluggedBoard()
    {
        using var board = StandIns.Board();
        Ui.Run(() =>
        {
            var main = WithProgram();
            // A download started at once holds the port; the push waits for it.
            Ui.Field<MobileSlider>(main.Form, "sliderSpeed").Value = 120;
            var busy = false;
            using (Ui.Answer(_ => busy = Ui.Field<bool>(main.Form, "_busy"))) Ui.Key(main.Form, Keys.T);
            Ui.Until(() => Ui.Toasts().Any(t => t.StartsWith("Thành công")), what: "the success notice");
            Assert.True(busy);
            Ui.Field<MobileSlider>(main.Form, "sliderSpeed").Value = 150;
            Ui.Field<MobileSlider>(main.Form, "sliderBrightness").Value = 60;
            // The sliders wait half a second after the last change, then push both.
            Ui.Pump(600);
            Ui.Until(() => !Ui.Field<bool>(main.Form, "_busy"), what: "the push");
            main.Close();
        });
        using var link = new SerialLink();
        Assert.True(link.FindDeviceAsync().GetAwaiter().GetResult());
        var rom = link.QueryAsync(DeviceCommand.ReadRom).GetAwaiter().GetResult();
        Assert.Equal(new GlobalSettings(60, 150).SpeedByte, rom[8]);
        Assert.Equal(new GlobalSettings(60, 150).BrightnessByte, rom[9]);
    }

    [Fact]
    public void AutoModeCountsASecondBoard()
    {
        using var board = StandIns.Board();
        Ui.Run(() =>
        {
            var groups = new List<GroupModel> { new(4) };
            groups[0].Effects.Add(new EffectModel(new CellMatrix(2, 4, 7)) { Delay = 1 });
            var package = new FrameBuilder(groups, GlobalSettings.Default, null!).BuildAll();
            using var form = new TransferForm(package);
            Ui.Field<CheckBox>(form, "chkAuto").Checked = true;
            form.Show();
            var count = Ui.Field<Label>(form, "lblAutoCount");
            Ui.Until(() => count.Text == "1", what: "the first board");
            board.Plug();
            Ui.Until(() => count.Text == "2", what: "the second board");
            Assert.Equal(2, form.TransferCount);
            Assert.True(form.Visible);
        });
    }

    [Fact]
    public void AV6BoardThatStopsAnsweringIsReported()
    {
        using var board = StandIns.Board("--v6");
        Ui.Run(() =>
        {
            var groups = new List<GroupModel> { new(8) { Delays = new byte[100] } };
            groups[0].Effects.Add(new EffectModel(new CellMatrix(100, 8, 7)) { Delay = 1 });
            using var form = new TransferForm(new FrameBuilder(groups, GlobalSettings.Default, null!).BuildAll());
            Ui.Field<TransferSession>(form, "_session").Progress += (sent, _) => { if (sent > 0) board.Pause(); };
            using (Ui.Answer(Ui.Click("OK")))
            {
                form.Show();
                Ui.Until(() => Ui.Field<Label>(form, "lblStatus").Text == "Lỗi", what: "the failure");
            }
        });
    }

    [Fact]
    public void AV6BoardIsSentToAfterConfirmation()
    {
        using var board = StandIns.Board("--v6");
        Ui.Run(() =>
        {
            var main = WithProgram();
            var asked = "";
            Send(main, f => { asked = Ui.MessageText(f); Ui.Click("OK")(f); });
            Assert.Contains("Mạch Calriro V6", asked);
            Assert.StartsWith("Thành công ( Mạch V6.x )", Ui.Toasts().Single());
            main.Close();
        });
    }
}

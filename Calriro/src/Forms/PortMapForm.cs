/*
 * Edits a working copy of a PortMap: a header row holding one value per channel, plus a target and
 * a source cell matrix that the two PortMapGrid controls draw and exchange cells between by drag
 * and drop. Header edits and the numAuto spinner rewrite the map and redraw everything through
 * RefreshAll. The grids hold references to _map.Target and _map.Source, so device reads copy into
 * those arrays in place rather than replacing _map. Save, or a successful device write, publishes
 * a clone in Result; every device call runs through WithDeviceAsync, which disables the form while
 * it runs.
 */
using Calriro.Controls;
using Calriro.Core.Hardware;
using Calriro.Core.Models;
using Calriro.Core.Protocol;
using Calriro.Services;

namespace Calriro.Forms;

/// <summary>Map cổng mạch (bảng 2 lớp).</summary>
public partial class PortMapForm : Form
{
    private const int RomBodyOffset = 8;
    private const int RomMapBase = 10;
    private PortMap _map;
    private bool _updatingHeader;

    public PortMapForm() : this(PortMap.CreateDefault(8, 110)) { }

    public PortMapForm(PortMap map)
    {
        InitializeComponent();
        btnReset.Image = Glyphs.Restore(LogicalToDeviceUnits(20), Color.FromArgb(0x46, 0x4C, 0x56));
        // Cloned so the caller's map is untouched until Save; Result stays null until Save or a
        // device write.
        _map = map.Clone();

        gridTarget.Data = _map.Target;
        gridSource.Data = _map.Source;
        InitHeaderGrid();
        LayoutGrids();
    }

    /// <summary>Dữ liệu map sau khi bấm Lưu.</summary>
    public PortMap Result { get; private set; } = null!;

    private void InitHeaderGrid()
    {
        // Raised so that setting cells programmatically does not re-enter
        // dgvHeader_CellValueChanged and trigger Rebuild.
        _updatingHeader = true;
        int size = gridTarget.CellSize;
        dgvHeader.Columns.Clear();
        dgvHeader.ColumnCount = _map.ChannelCount;
        dgvHeader.RowTemplate.Height = size;
        dgvHeader.ColumnHeadersHeight = size;
        for (int c = 0; c < _map.ChannelCount; c++)
        {
            var col = dgvHeader.Columns[c];
            col.Width = size;
            col.HeaderText = (c + 1).ToString();
            col.SortMode = DataGridViewColumnSortMode.NotSortable;
            col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            col.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
        }
        // A single editable row under the numbered headers; column c shows _map.Header[c].
        dgvHeader.RowCount = 1;
        RefreshHeaderValues();
        _updatingHeader = false;
    }

    private void RefreshHeaderValues()
    {
        _updatingHeader = true;
        for (int c = 0; c < _map.ChannelCount; c++)
            dgvHeader[c, 0].Value = _map.Header[c];
        _updatingHeader = false;
    }

    private void dgvHeader_CellValueChanged(object sender, DataGridViewCellEventArgs e)
    {
        if (_updatingHeader || e.ColumnIndex < 0 || e.RowIndex != 0) return;
        // A failed parse, such as a cleared cell, leaves v at 0. The editor allows at most two
        // digits, so the value fits in a byte.
        byte.TryParse(Convert.ToString(dgvHeader[e.ColumnIndex, 0].Value), out byte v);
        _map.Header[e.ColumnIndex] = v;
        Rebuild();
    }

    private void dgvHeader_EditingControlShowing(object? sender, DataGridViewEditingControlShowingEventArgs e)
    {
        if (e.Control is not TextBox tb) return;
        tb.MaxLength = 2;
        // The editing TextBox can be reused between edits; removing the handler first keeps it
        // from being attached twice.
        tb.KeyPress -= DigitsOnly;
        tb.KeyPress += DigitsOnly;
    }

    private static void DigitsOnly(object? sender, KeyPressEventArgs e)
    {
        // Control characters such as Backspace pass through; any other non-digit is swallowed.
        if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar)) e.Handled = true;
    }

    private void Rebuild()
    {
        _map.RebuildFromHeader();
        RefreshAll();
    }

    private void RefreshAll()
    {
        RefreshHeaderValues();
        gridTarget.Invalidate();
        gridSource.Invalidate();
    }

    private void gridTarget_CellDropped(object? sender, PortDropEventArgs e)
    {
        // A drop from gridSource moves a cell into the target; any other drop on the target is a
        // move within the target. The grids redraw only when the map reports a change.
        bool moved = e.Data.Source == gridSource
            ? _map.MoveSourceToTarget(e.Data.Row, e.Data.Column, e.Column)
            : _map.MoveTargetToTarget(e.Data.Row, e.Data.Column, e.Column);
        if (moved) RefreshAll();
    }

    private void gridSource_CellDropped(object? sender, PortDropEventArgs e)
    {
        // Only cells dragged out of the target can return to the source.
        if (e.Data.Source != gridTarget) return;
        if (_map.MoveTargetToSource(e.Data.Row, e.Data.Column)) RefreshAll();
    }

    private void numAuto_ValueChanged(object? sender, EventArgs e)
    {
        _map.SetAllHeaders((byte)numAuto.Value);
        RefreshAll();
    }

    private void btnReset_Click(object? sender, EventArgs e)
    {
        // Setting Value to the value it already has raises no ValueChanged, so the handler is
        // called directly in that case.
        if (numAuto.Value == 1) numAuto_ValueChanged(null, EventArgs.Empty);
        else numAuto.Value = 1;
    }

    private void btnSave_Click(object? sender, EventArgs e)
    {
        Result = _map.Clone();
        DialogResult = DialogResult.OK;
        Close();
    }

    private async void btnWriteDevice_Click(object? sender, EventArgs e)
    {
        await WithDeviceAsync(async link =>
        {
            byte[] info = await link.QueryAsync(DeviceCommand.ReadRom, 50);
            // The ROM reply must have at least 12 bytes and the expected first two bytes before
            // bytes 8–11 are copied into the outgoing frame.
            if (info.Length < 12 || info[0] != 0x88 || info[1] != 0x01)
            {
                MessageBox.Show(this, "Không lấy được thông tin mạch", "Lỗi", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // A fixed 136-byte frame: bytes 0–1 set here, bytes 8–11 echoed from the ROM reply,
            // map data from byte 18, and 0xFF padding after it. For example, 100 bytes of map data
            // fill bytes 18–117 and pad 118–135.
            var frame = new byte[136];
            frame[0] = 0xAA;
            frame[1] = 0x04;
            frame[8] = info[8];
            frame[9] = info[9];
            frame[10] = info[10];
            frame[11] = info[11];
            byte[] mapData = _map.ToMapData();
            Array.Copy(mapData, 0, frame, 18, mapData.Length);
            for (int i = 18 + mapData.Length; i < frame.Length; i++) frame[i] = 0xFF;
            link.Write(frame);

            Result = _map.Clone();
            Toast.Show("Đã ghi cấu hình xuống mạch", "Thông báo", 15);
        });
    }

    private async void btnReadDevice_Click(object? sender, EventArgs e)
    {
        await WithDeviceAsync(async link =>
        {
            byte[] hardwareInfo = await link.QueryAsync(DeviceCommand.ReadHardwareInfo, 50);
            // A valid hardware-info reply with a nonzero third byte sets the port count before the
            // ROM is parsed with it.
            if (hardwareInfo.Length > 2 && hardwareInfo[0] == 0x88 && hardwareInfo[1] == 0x03 && hardwareInfo[2] > 0)
                _map.SetPortCount(hardwareInfo[2]);

            byte[] info = await link.QueryAsync(DeviceCommand.ReadRom, 50);
            if (info.Length < 19 || info[0] != 0x88 || info[1] != 0x01)
            {
                MessageBox.Show(this, "Không lấy được thông tin mạch", "Lỗi", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // The ROM map is parsed from offset 18 using the current channel and port counts.
            ApplyMap(PortMap.FromRom(info, 18, _map.ChannelCount, _map.PortCount));
        });
    }

    private void ApplyMap(PortMap map)
    {
        // Copies into the existing arrays so the grids, which reference them, show the new values.
        Array.Copy(map.Header, _map.Header, _map.ChannelCount);
        CopyMatrix(map.Target, _map.Target);
        CopyMatrix(map.Source, _map.Source);
        RefreshAll();
    }

    private static void CopyMatrix(CellMatrix from, CellMatrix to)
    {
        // Copies only the overlapping length, so matrices of different sizes do not throw.
        Array.Copy(from.Data, to.Data, Math.Min(from.Data.Length, to.Data.Length));
    }

    private async Task WithDeviceAsync(Func<SerialLink, Task> action)
    {
        // A new link per operation, disposed when the call ends. The form is disabled until the
        // finally block, so no second operation can start meanwhile.
        using var link = new SerialLink();
        UseWaitCursor = true;
        Enabled = false;
        try
        {
            if (!await link.FindDeviceAsync()) { Toast.Show("Không thấy mạch", "Lỗi", 25); return; }
            await action(link);
        }
        catch (Exception ex) when (ex is IOException or InvalidOperationException or TimeoutException or UnauthorizedAccessException)
        {
            Toast.Show($"Không thành công: {ex.Message}", "Lỗi", 25);
        }
        finally
        {
            Enabled = true;
            UseWaitCursor = false;
        }
    }

    private void LayoutGrids()
    {
        var tSize = gridTarget.GetPreferredGridSize();
        var sSize = gridSource.GetPreferredGridSize();
        // Header height plus one row plus 2 pixels; the target grid starts 2 pixels below that.
        int headerArea = dgvHeader.ColumnHeadersHeight + dgvHeader.RowTemplate.Height + 2;
        dgvHeader.SetBounds(0, 0, tSize.Width + 1, headerArea);
        gridTarget.SetBounds(0, headerArea + 2, tSize.Width, tSize.Height);

        var area = Screen.FromControl(this).WorkingArea;
        // Caps the target panel so the source grid and 80 logical units of margin still fit on the
        // screen; beyond the cap, the AutoScroll panel scrolls horizontally.
        int maxTargetWidth = area.Width - sSize.Width - LogicalToDeviceUnits(80);
        int hScroll = SystemInformation.HorizontalScrollBarHeight;
        pnlTarget.Size = new Size(
            Math.Min(tSize.Width + 4, maxTargetWidth),
            headerArea + tSize.Height + hScroll + 6);
        gridSource.Size = sSize;
        int targetGridTop = pnlTarget.Top + gridTarget.Bottom;
        // Căn mép dưới của bảng source theo bảng target (nhưng không đè lên thanh công cụ)
        int srcTop = Math.Max(pnlToolbar.Bottom + LogicalToDeviceUnits(8), targetGridTop - sSize.Height);
        gridSource.Location = new Point(pnlTarget.Right + LogicalToDeviceUnits(10), srcTop);

        // Wide enough for the source grid or the toolbar's preferred width, whichever is larger.
        int clientWidth = Math.Max(gridSource.Right + LogicalToDeviceUnits(12), pnlToolbar.GetPreferredSize(Size.Empty).Width);
        ClientSize = new Size(clientWidth, Math.Max(pnlTarget.Bottom, gridSource.Bottom) + LogicalToDeviceUnits(12));
    }
}

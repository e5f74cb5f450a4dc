/*
 * Shows a borderless floating window with one DemoStrip per group, in the same order as the
 * groups, so strip i always belongs to group i. A 40 ms timer advances a shared tick and asks each
 * group for the row it is playing at that tick. F2 and F3 change the cell size in steps of 5, and
 * ApplyCellSize re-lays the strips and resizes the window. Dragging the title label moves the
 * window, and closing stops the timer.
 */
using Calriro.Controls;
using Calriro.Core.Models;

namespace Calriro.Forms;

/// <summary>Cửa sổ nổi xem thử các nhóm. F2/F3 thu phóng, Esc đóng.</summary>
public sealed class PreviewForm : Form
{
    private const int Gap = 10;
    private readonly IReadOnlyList<GroupModel> _groups;
    private readonly List<DemoStrip> _strips = new();
    private readonly System.Windows.Forms.Timer _timer = new() { Interval = 40 };
    private readonly Panel _header;
    private readonly Panel _container;
    private int _tick;
    /// <summary>
    /// Cell size in logical units, kept between 5 and 100 by OnKeyDown.
    /// </summary>
    private int _cellSize = 20;
    private Point _dragStart;

    public PreviewForm(IReadOnlyList<GroupModel> groups)
    {
        _groups = groups;
        Text = "Xem thử";
        FormBorderStyle = FormBorderStyle.None;
        StartPosition = FormStartPosition.CenterParent;
        ShowInTaskbar = false;
        // Lets the form receive F2, F3 and Esc before the child controls.
        KeyPreview = true;
        BackColor = Color.FromArgb(0x2D, 0x2D, 0x30);
        DoubleBuffered = true;
        // Scaling is done by hand through LogicalToDeviceUnits in ApplyCellSize.
        AutoScaleMode = AutoScaleMode.None;

        _header = new Panel
        {
            Dock = DockStyle.Top,
            Height = LogicalToDeviceUnits(26),
            BackColor = Color.FromArgb(0x00, 0x7A, 0xCC),
            Cursor = Cursors.SizeAll
        };
        var lblTitle = new Label
        {
            Text = "Xem thử   (F2 / F3: thu / phóng — Esc: đóng)",
            ForeColor = Color.White,
            Dock = DockStyle.Fill,
            TextAlign = ContentAlignment.MiddleLeft,
            Padding = new Padding(6, 0, 0, 0)
        };
        var btnClose = new Button
        {
            Text = "✕",
            Dock = DockStyle.Right,
            Width = LogicalToDeviceUnits(32),
            FlatStyle = FlatStyle.Flat,
            ForeColor = Color.White,
            TabStop = false
        };
        btnClose.FlatAppearance.BorderSize = 0;
        btnClose.FlatAppearance.MouseOverBackColor = Color.IndianRed;
        btnClose.Click += (_, _) => Close();
        _header.Controls.Add(lblTitle);
        _header.Controls.Add(btnClose);
        // Only the label, which fills the header, handles dragging.
        lblTitle.MouseDown += Header_MouseDown;
        lblTitle.MouseMove += Header_MouseMove;

        _container = new Panel { Dock = DockStyle.Fill, BackColor = BackColor };
        Controls.Add(_container);
        Controls.Add(_header);

        foreach (GroupModel g in groups)
        {
            var strip = new DemoStrip { ColumnCount = g.ColumnCount, BackColor = BackColor };
            _strips.Add(strip);
            _container.Controls.Add(strip);
        }
        ApplyCellSize();
        _timer.Tick += OnTick;
    }

    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);
        // Animation starts only once the window is visible.
        _timer.Start();
    }

    private void OnTick(object? sender, EventArgs e)
    {
        for (int i = 0; i < _groups.Count; i++)
        {
            // Groups with no effects keep the strip's last row; a null row also leaves the strip
            // unchanged.
            if (_groups[i].Effects.Count == 0) continue;
            byte?[]? row = _groups[i].GetPlayingRowData(_tick, false);
            if (row != null) _strips[i].Row = row;
        }
        // Wraps to 0 instead of overflowing int.
        _tick = _tick == int.MaxValue ? 0 : _tick + 1;
    }

    private void ApplyCellSize()
    {
        int gap = LogicalToDeviceUnits(5);
        int cell = LogicalToDeviceUnits(_cellSize);
        int x = gap;
        foreach (DemoStrip strip in _strips)
        {
            strip.LogicalCellSize = _cellSize;
            // At 96 DPI with _cellSize 20 and 8 columns, the strip is 161 pixels wide, and the
            // next strip starts at 5 + 161 + 10 = 176.
            strip.SetBounds(x, LogicalToDeviceUnits(5), cell * strip.ColumnCount + 1, cell + 1);
            x += strip.Width + LogicalToDeviceUnits(Gap);
        }
        int stripWidth = LogicalToDeviceUnits(320);
        // The window is at least 320 logical units wide; its height fits the header, one cell row
        // and 12 units of margin.
        ClientSize = new Size(Math.Max(stripWidth, x), _header.Height + cell + LogicalToDeviceUnits(12));
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        switch (e.KeyCode)
        {
            case Keys.Escape:
                Close();
                break;
            case Keys.F3:
                // Only grows while below 100, so the largest size is 100. F2 stops at 5 the same
                // way.
                if (_cellSize < 100) { _cellSize += 5; ApplyCellSize(); }
                break;
            case Keys.F2:
                if (_cellSize > 5) { _cellSize -= 5; ApplyCellSize(); }
                break;
        }
    }

    /// <summary>
    /// The press point in label coordinates; MouseMove shifts the window by how far the cursor has
    /// moved from it.
    /// </summary>
    private void Header_MouseDown(object? sender, MouseEventArgs e) => _dragStart = e.Location;

    private void Header_MouseMove(object? sender, MouseEventArgs e)
    {
        if (e.Button == MouseButtons.Left)
            Location = new Point(Left + e.X - _dragStart.X, Top + e.Y - _dragStart.Y);
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        _timer.Stop();
        base.OnFormClosing(e);
    }

    protected override void Dispose(bool disposing)
    {
        // The timer is not in a components container, so it is disposed here.
        if (disposing) _timer.Dispose();
        base.Dispose(disposing);
    }
}

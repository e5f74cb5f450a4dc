using System.ComponentModel;
using Calriro.Core.Models;

namespace Calriro.Controls;

/// <summary>A port cell being dragged: the grid it came from and its place there.</summary>
public sealed record PortCell(PortMapGrid Source, int Row, int Column);

public sealed class PortDropEventArgs(PortCell data, int column) : EventArgs
{
    public PortCell Data { get; } = data;

    /// <summary>The column of the grid the cell was dropped on.</summary>
    public int Column { get; } = column;
}

/// <summary>
/// Draws <see cref="Data"/> as square port cells of <see cref="CellSize"/>. A port cell dragged onto
/// a column of this grid or of another one in the same window raises that grid's
/// <see cref="CellDropped"/>.
/// </summary>
[DesignerCategory("Code")]
public class PortMapGrid : Control
{
    private static readonly Brush s_portBrush = new SolidBrush(Color.FromArgb(0x4A, 0x90, 0xE2));
    private CellMatrix _data = new(0, 0);
    private PortCell? _dragging;

    public PortMapGrid()
    {
        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
            | ControlStyles.ResizeRedraw, true);
        BackColor = Color.White;
    }

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public CellMatrix Data
    {
        get => _data;
        set { _data = value; Invalidate(); }
    }

    [Browsable(false)]
    public int CellSize => LogicalToDeviceUnits(25);

    public event EventHandler<PortDropEventArgs>? CellDropped;

    /// <summary>The size that shows every cell with its grid lines.</summary>
    public Size GetPreferredGridSize() => new(_data.ColumnCount * CellSize + 1, _data.RowCount * CellSize + 1);

    protected override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);
        var row = e.Y / CellSize;
        var column = e.X / CellSize;
        _dragging = e.Button == MouseButtons.Left && _data[row, column] is not null ? new PortCell(this, row, column) : null;
        if (_dragging is not null) Cursor = Cursors.Hand;
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
        base.OnMouseUp(e);
        Cursor = Cursors.Default;
        if (_dragging is not { } cell) return;
        _dragging = null;
        // The pointer stays captured by this grid while the button is down, so the grid under it
        // is looked up in the window, at the pointer's screen position: Mono gives a release left
        // of this grid the right X but a Y of -1.
        var screen = MousePosition;
        if (FindForm() is not { } form || FindGrid(form, screen) is not { } target) return;
        var column = target.PointToClient(screen).X / target.CellSize;
        if (column < target._data.ColumnCount)
            target.CellDropped?.Invoke(target, new PortDropEventArgs(cell, column));
    }

    private static PortMapGrid? FindGrid(Control parent, Point screen)
    {
        foreach (Control child in parent.Controls)
        {
            if (!child.Visible || !child.RectangleToScreen(child.ClientRectangle).Contains(screen)) continue;
            if (child is PortMapGrid grid) return grid;
            if (FindGrid(child, screen) is { } inner) return inner;
        }
        return null;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        g.Clear(BackColor);
        var size = CellSize;
        for (var row = 0; row < _data.RowCount; row++)
        {
            for (var column = 0; column < _data.ColumnCount; column++)
            {
                var cell = new Rectangle(column * size, row * size, size, size);
                if (_data[row, column] is { } port)
                {
                    g.FillRectangle(s_portBrush, cell.X + 1, cell.Y + 1, size - 1, size - 1);
                    g.DrawString(port.ToString(), Font, Brushes.White, cell, GridStyle.Center);
                }
                g.DrawRectangle(Pens.Silver, cell);
            }
        }
    }
}

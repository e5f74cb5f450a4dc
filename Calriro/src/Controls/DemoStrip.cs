using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Calriro.Controls;

/// <summary>
/// Read-only preview of a single row of LED cells, drawn with grid lines.
/// </summary>
[DesignerCategory("Code")]
public class DemoStrip : Control
{
    /// <summary>Cell size in logical pixels, clamped to 6..100.</summary>
    [DefaultValue(20)]
    public int LogicalCellSize
    {
        get => _logicalCellSize;
        set { _logicalCellSize = Math.Clamp(value, 6, 100); Invalidate(); }
    }

    private int _logicalCellSize = 20;

    /// <summary>Number of columns to render.</summary>
    [DefaultValue(0)]
    public int ColumnCount
    {
        get => _columnCount;
        // Values are not clamped; a zero or negative count leaves only the left grid line.
        set { _columnCount = value; Invalidate(); }
    }

    private int _columnCount;

    /// <summary>Optional per-column colors; rendered left-to-right. Setting it also sets the column count.</summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public byte?[]? Row
    {
        get => _row;
        // A null Row keeps the current column count, which then draws an empty grid.
        set { _row = value; if (value != null) _columnCount = value.Length; Invalidate(); }
    }

    private byte?[]? _row;

    /// <summary>If positive, overrides <see cref="LogicalCellSize"/> with a device-pixel cell size.</summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public int PixelCellSize { get; set; }

    /// <summary>If true, the demo occupies the logical width from the control's left edge;
    /// otherwise it is centered horizontally.</summary>
    [DefaultValue(false)]
    public bool AlignLeft { get; set; }

    /// <summary>Effective device-pixel cell size.</summary>
    public int CellSize => PixelCellSize > 0 ? PixelCellSize : LogicalToDeviceUnits(_logicalCellSize);

    public DemoStrip()
    {
        SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer
                 | ControlStyles.AllPaintingInWmPaint, true);
        BackColor = GridStyle.Background;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        g.Clear(BackColor);
        int cs = CellSize;
        int width = cs * _columnCount;
        // Centring uses integer division, so an odd leftover pixel goes to the right; if the row
        // is wider than the control, x0 is negative and the row is clipped equally on both sides.
        int x0 = AlignLeft ? 0 : (Width - width) / 2;
        int y0 = (Height - cs) / 2;

        for (int i = 0; i < _columnCount; i++)
        {
            // Cells beyond the end of Row, or with a null value, are left unfilled, so ColumnCount
            // may exceed Row's length and empty cells still get grid lines.
            if (_row != null && i < _row.Length && _row[i] is { } c)
                g.FillRectangle(LedPalette.BrushFor(c), x0 + i * cs + 1, y0 + 1, cs - 1, cs - 1);
        }
        // Grid lines
        for (int i = 0; i <= _columnCount; i++)
            g.DrawLine(GridStyle.LinePen, x0 + i * cs, y0, x0 + i * cs, y0 + cs);
        // The horizontal lines span exactly the cell area, for example 5 columns at 20 pixels run
        // from x0 to x0 + 100.
        g.DrawLine(GridStyle.LinePen, x0, y0, x0 + width, y0);
        g.DrawLine(GridStyle.LinePen, x0, y0 + cs, x0 + width, y0 + cs);
    }
}

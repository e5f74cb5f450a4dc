/*
 * A single owner-drawn row: a right-aligned number in a fixed column, with its Text beside it.
 * While Selected, both switch to the system highlight colours. Setting Selected repaints the row.
 * A double click raises Activated after the base handler has run. Payload carries the caller's
 * object untouched.
 */
using System.ComponentModel;

namespace Calriro.Controls;

/// <summary>One row of the library list: its number and text; a double click activates it.</summary>
[DesignerCategory("Code")]
public class ListEntry : Control
{
    private bool _selected;

    public ListEntry()
    {
        // StandardDoubleClick lets two quick clicks reach OnDoubleClick on this custom control.
        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
            | ControlStyles.ResizeRedraw | ControlStyles.StandardDoubleClick, true);
        BackColor = Color.White;
    }

    public int Number { get; set; }

    /// <summary>What the entry stands for (the library's group file).</summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public object? Payload { get; set; }

    [DefaultValue(false)]
    public bool Selected
    {
        get => _selected;
        set { _selected = value; Invalidate(); }
    }

    public event EventHandler? Activated;

    protected override void OnDoubleClick(EventArgs e)
    {
        base.OnDoubleClick(e);
        Activated?.Invoke(this, EventArgs.Empty);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        g.Clear(_selected ? SystemColors.Highlight : BackColor);
        var color = _selected ? SystemColors.HighlightText : ForeColor;
        // The number column is 28 logical pixels scaled to the DPI. The text starts 4 device
        // pixels past it, takes the rest of the width and ends in an ellipsis when it does not
        // fit.
        var numberWidth = LogicalToDeviceUnits(28);
        var flags = TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis;
        TextRenderer.DrawText(g, Number.ToString(), Font, new Rectangle(0, 0, numberWidth, Height), color, flags | TextFormatFlags.Right);
        TextRenderer.DrawText(g, Text, Font, new Rectangle(numberWidth + 4, 0, Width - numberWidth - 4, Height), color, flags);
    }
}

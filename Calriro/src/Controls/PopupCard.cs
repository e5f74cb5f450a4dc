/*
 * A panel that paints a title bar of fixed logical height, with an accent stripe, a bold title and
 * an accent border. A flat close button stays anchored in the bar's right corner. The top padding
 * reserves the bar, so docked children start below it. The close button only raises CloseRequested
 * and leaves closing to the listener.
 */
using System.ComponentModel;

namespace Calriro.Controls;

/// <summary>
/// A panel with a title bar: the <see cref="Title"/> on an <see cref="Accent"/> strip and a close
/// button that raises <see cref="CloseRequested"/>. Docked children fill the space below the bar.
/// </summary>
[DesignerCategory("Code")]
public class PopupCard : Panel
{
    private const int LogicalTitleHeight = 32;
    private readonly Button _close;
    private string _title = string.Empty;
    private Color _accent = Color.FromArgb(0, 122, 255);

    public PopupCard()
    {
        SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
        var title = LogicalToDeviceUnits(LogicalTitleHeight);
        // The top padding is the bar height plus 2, and OnPaint recovers the bar height as
        // Padding.Top - 2, so a change to one needs the same change to the other.
        Padding = new Padding(1, title + 2, 1, 1);
        _close = new Button
        {
            Text = "✕",
            FlatStyle = FlatStyle.Flat,
            Size = new Size(title - 4, title - 4),
            Anchor = AnchorStyles.Top | AnchorStyles.Right,
            TabStop = false,
        };
        _close.FlatAppearance.BorderSize = 0;
        _close.Click += (_, _) => CloseRequested?.Invoke(this, EventArgs.Empty);
        Controls.Add(_close);
        PlaceCloseButton();
    }

    [DefaultValue("")]
    public string Title
    {
        get => _title;
        set { _title = value; Invalidate(); }
    }

    public Color Accent
    {
        get => _accent;
        set { _accent = value; Invalidate(); }
    }

    public event EventHandler? CloseRequested;

    protected override void OnResize(EventArgs eventargs)
    {
        base.OnResize(eventargs);
        PlaceCloseButton();
    }

    /// <summary>
    /// Called on every resize as well as from the constructor, keeping the button 3 pixels from the
    /// top and right edges.
    /// </summary>
    private void PlaceCloseButton() => _close.Location = new Point(Width - _close.Width - 3, 3);

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        var g = e.Graphics;
        var bar = new Rectangle(0, 0, Width, Padding.Top - 2);
        using (var accent = new SolidBrush(_accent))
            g.FillRectangle(accent, 0, 0, LogicalToDeviceUnits(4), bar.Height);
        // The title's width stops at the close button's left edge, so a long title is cut with an
        // ellipsis before it reaches the button.
        var text = new Rectangle(LogicalToDeviceUnits(10), 0, _close.Left - LogicalToDeviceUnits(10), bar.Height);
        using (var bold = new Font(Font, FontStyle.Bold))
            TextRenderer.DrawText(g, _title, bold, text, ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
        using var border = new Pen(_accent);
        g.DrawRectangle(border, 0, 0, Width - 1, Height - 1);
    }
}

using System.ComponentModel;

namespace Calriro.Controls;

/// <summary>
/// Scrolls the one panel it hosts along <see cref="Orientation"/> with a thin
/// <see cref="MacScrollBar"/>. With <see cref="Overlay"/> the bar lies over the content; otherwise
/// it takes its own strip, and <see cref="ViewportSize"/> leaves it out.
/// </summary>
[DesignerCategory("Code")]
public class ScrollHost : Panel
{
    private const int LogicalBarSize = 10;
    private readonly MacScrollBar _bar = new() { AlwaysVisible = false, SmallChange = 40 };
    private Control? _content;
    private Orientation _orientation = Orientation.Vertical;
    private bool _overlay;

    public ScrollHost()
    {
        _bar.ValueChanged += (_, _) => PlaceContent();
        Controls.Add(_bar);
        LayoutBar();
    }

    [DefaultValue(Orientation.Vertical)]
    public Orientation Orientation
    {
        get => _orientation;
        set { _orientation = value; LayoutBar(); }
    }

    [DefaultValue(false)]
    public bool Overlay
    {
        get => _overlay;
        set { _overlay = value; LayoutBar(); }
    }

    public Color ThumbColor
    {
        get => _bar.ThumbColor;
        set => _bar.ThumbColor = value;
    }

    /// <summary>The part of the client area the hosted panel shows in.</summary>
    [Browsable(false)]
    public Size ViewportSize
    {
        get
        {
            var size = ClientSize;
            if (_overlay) return size;
            var bar = LogicalToDeviceUnits(LogicalBarSize);
            return _orientation == Orientation.Horizontal
                ? new Size(size.Width, Math.Max(0, size.Height - bar))
                : new Size(Math.Max(0, size.Width - bar), size.Height);
        }
    }

    /// <summary>Scrolls to the far end of the hosted panel.</summary>
    public void ScrollToEnd()
    {
        UpdateRange();
        _bar.Value = _bar.Maximum;
    }

    protected override void OnControlAdded(ControlEventArgs e)
    {
        base.OnControlAdded(e);
        if (e.Control == _bar) return;
        _content = e.Control;
        _content.SizeChanged += (_, _) => UpdateRange();
        _bar.BringToFront();
        UpdateRange();
    }

    protected override void OnResize(EventArgs eventargs)
    {
        base.OnResize(eventargs);
        LayoutBar();
    }

    protected override void OnMouseWheel(MouseEventArgs e)
    {
        base.OnMouseWheel(e);
        _bar.Value += e.Delta > 0 ? -_bar.SmallChange : _bar.SmallChange;
    }

    private void LayoutBar()
    {
        var bar = LogicalToDeviceUnits(LogicalBarSize);
        _bar.Orientation = _orientation;
        _bar.Bounds = _orientation == Orientation.Horizontal
            ? new Rectangle(0, ClientSize.Height - bar, ClientSize.Width, bar)
            : new Rectangle(ClientSize.Width - bar, 0, bar, ClientSize.Height);
        _bar.Anchor = _orientation == Orientation.Horizontal
            ? AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom
            : AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
        UpdateRange();
    }

    private void UpdateRange()
    {
        if (_content is null) return;
        var horizontal = _orientation == Orientation.Horizontal;
        var view = horizontal ? ViewportSize.Width : ViewportSize.Height;
        var length = horizontal ? _content.Width : _content.Height;
        _bar.LargeChange = Math.Max(1, view);
        _bar.Maximum = Math.Max(0, length - 1);
        PlaceContent();
        _bar.Invalidate();
    }

    private void PlaceContent()
    {
        if (_content is null) return;
        _content.Location = _orientation == Orientation.Horizontal
            ? new Point(-_bar.Value, 0)
            : new Point(0, -_bar.Value);
    }
}

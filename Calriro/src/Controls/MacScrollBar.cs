/*
 * A custom-painted scroll bar. The thumb's size and position are worked out from Minimum, Maximum,
 * LargeChange and Value on every paint or mouse event, so nothing is cached between them. The
 * range setters re-run the Value setter to pull the current value back into range, which can raise
 * ValueChanged. Mouse down either starts a thumb drag, stored as the pointer's offset into the
 * thumb, or pages by LargeChange. Mouse move maps that offset back to a value, and mouse up ends
 * the drag.
 */
using System.ComponentModel;

namespace Calriro.Controls;

/// <summary>
/// A thin custom-drawn scroll bar with the ScrollBar value rules: Value runs from Minimum to
/// Maximum - LargeChange + 1. Unless <see cref="AlwaysVisible"/>, it draws nothing and takes no
/// input while everything fits.
/// </summary>
[DesignerCategory("Code")]
public class MacScrollBar : Control
{
    private int _minimum;
    private int _maximum = 100;
    private int _largeChange = 10;
    private int _value;
    private int? _dragOffset;
    private Color _thumbColor = Color.Gray;

    public MacScrollBar()
    {
        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
            | ControlStyles.ResizeRedraw, true);
    }

    [DefaultValue(Orientation.Vertical)]
    public Orientation Orientation { get; set; } = Orientation.Vertical;

    [DefaultValue(0)]
    public int Minimum
    {
        get => _minimum;
        set { _minimum = value; Value = _value; Invalidate(); }
    }

    [DefaultValue(100)]
    public int Maximum
    {
        get => _maximum;
        set { _maximum = value; Value = _value; Invalidate(); }
    }

    [DefaultValue(1)]
    public int SmallChange { get; set; } = 1;

    [DefaultValue(10)]
    public int LargeChange
    {
        get => _largeChange;
        set { _largeChange = Math.Max(1, value); Value = _value; Invalidate(); }
    }

    [DefaultValue(0)]
    public int Value
    {
        get => _value;
        set
        {
            // Clamping uses MaxValue, not Maximum. With a range of 0..100 and LargeChange 10, the
            // largest value is 91, which puts the thumb's far edge at the end of the track.
            var v = Math.Max(_minimum, Math.Min(MaxValue, value));
            if (v == _value) return;
            _value = v;
            Invalidate();
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    [DefaultValue(typeof(Color), "Gray")]
    public Color ThumbColor
    {
        get => _thumbColor;
        set { _thumbColor = value; Invalidate(); }
    }

    [DefaultValue(true)]
    public bool AlwaysVisible { get; set; } = true;

    public event EventHandler? ValueChanged;

    private int MaxValue => Math.Max(_minimum, _maximum - _largeChange + 1);

    /// <summary>
    /// True when the whole range fits in one page. With 0..9 and LargeChange 10, 10 &lt;= 10 holds,
    /// so the bar draws nothing and ignores clicks unless AlwaysVisible is set.
    /// </summary>
    private bool Fits => _maximum - _minimum + 1 <= _largeChange;

    private bool Horizontal => Orientation == Orientation.Horizontal;

    private int Length => Horizontal ? Width : Height;

    private (int Start, int Size) Thumb
    {
        get
        {
            var range = Math.Max(1, _maximum - _minimum + 1);
            // The thumb's share of the length is the page's share of the range, at least 20
            // logical pixels and at most the whole length. The long cast keeps Length times
            // LargeChange from overflowing. Example at 96 DPI: length 200, range 0..99 and
            // LargeChange 10 give size 20 and travel 90, so Value 45 starts the thumb at 180*45/90
            // = 90.
            var size = Math.Max(LogicalToDeviceUnits(20), (int)((long)Length * _largeChange / range));
            size = Math.Min(size, Length);
            var travel = MaxValue - _minimum;
            var start = travel > 0 ? (int)((long)(Length - size) * (_value - _minimum) / travel) : 0;
            return (start, size);
        }
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);
        if (e.Button != MouseButtons.Left || (Fits && !AlwaysVisible)) return;
        var at = Horizontal ? e.X : e.Y;
        var (start, size) = Thumb;
        // Pressing the thumb starts a drag; pressing the track pages toward the pointer.
        if (at >= start && at < start + size) _dragOffset = at - start;
        else Value += at < start ? -_largeChange : _largeChange;
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        if (_dragOffset is not { } offset) return;
        var (_, size) = Thumb;
        var travel = Length - size;
        // When the thumb fills the track there is nowhere to drag it, and zero travel would
        // otherwise be used as a divisor.
        if (travel <= 0) return;
        var at = (Horizontal ? e.X : e.Y) - offset;
        // This reverses the Thumb start formula, scaling the thumb's leading edge from pixels back
        // into the value range. The Value setter clamps the result when the pointer goes past
        // either end.
        Value = _minimum + (int)Math.Round((double)at * (MaxValue - _minimum) / travel);
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
        base.OnMouseUp(e);
        _dragOffset = null;
    }

    protected override void OnMouseWheel(MouseEventArgs e)
    {
        base.OnMouseWheel(e);
        Value += e.Delta > 0 ? -SmallChange : SmallChange;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        e.Graphics.Clear(BackColor);
        if (Fits && !AlwaysVisible) return;
        var (start, size) = Thumb;
        var inset = Math.Max(1, (Horizontal ? Height : Width) / 4);
        var thumb = Horizontal
            ? new Rectangle(start, inset, size, Height - inset * 2)
            : new Rectangle(inset, start, Width - inset * 2, size);
        using var brush = new SolidBrush(_thumbColor);
        e.Graphics.FillRectangle(brush, thumb);
    }
}

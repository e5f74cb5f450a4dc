/*
 * A focusable slider. It paints an icon in a square at its left, a 4-pixel track across the rest
 * and the value with a percent sign above the track. Mouse, wheel and key input all go through the
 * Value setter. That setter clamps by way of SetValueSilently and raises ValueChanged only when
 * the clamped value differs. The range setters clamp without raising it. Pointer positions are
 * snapped to multiples of Step counted from Minimum.
 */
using System.ComponentModel;

namespace Calriro.Controls;

/// <summary>
/// A compact percent slider. A click or a sideways drag sets the value under the pointer; the mouse
/// wheel and the arrow keys change it by <see cref="Step"/>; a right click returns it to
/// <see cref="DefaultValue"/>. It shows its value in percent next to its <see cref="Icon"/>.
/// </summary>
[DesignerCategory("Code")]
public class MobileSlider : Control
{
    public enum SliderIcon { Speed, Brightness }

    private int _minimum;
    private int _maximum = 100;
    private int _value;

    public MobileSlider()
    {
        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
            | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
        TabStop = true;
        Cursor = Cursors.Hand;
    }

    [DefaultValue(0)]
    public int Minimum
    {
        get => _minimum;
        // Re-clamps the current value to the new range without notifying listeners, so a range
        // change can move Value silently.
        set { _minimum = value; SetValueSilently(_value); }
    }

    [DefaultValue(100)]
    public int Maximum
    {
        get => _maximum;
        set { _maximum = value; SetValueSilently(_value); }
    }

    [DefaultValue(0)]
    public int Value
    {
        get => _value;
        set
        {
            var old = _value;
            SetValueSilently(value);
            if (_value != old) ValueChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>The value a right click returns to.</summary>
    [DefaultValue(0)]
    public int DefaultValue { get; set; }

    [DefaultValue(1)]
    public int Step { get; set; } = 1;

    [DefaultValue(SliderIcon.Speed)]
    public SliderIcon Icon { get; set; }

    public event EventHandler? ValueChanged;

    /// <summary>Sets the value, kept within Minimum..Maximum, without raising ValueChanged.</summary>
    public void SetValueSilently(int value)
    {
        _value = Math.Max(_minimum, Math.Min(_maximum, value));
        Invalidate();
    }

    private Rectangle Track
    {
        get
        {
            // The track starts one control height from the left, which leaves a square for the
            // icon. It is at least 1 pixel wide, so SetFromPointer never divides by zero.
            var left = Height;
            return new Rectangle(left, Height / 2 - 2, Math.Max(1, Width - left - 2), 4);
        }
    }

    private void SetFromPointer(int x)
    {
        var track = Track;
        // Maps x linearly onto the range. An x outside the track gives a raw value out of range,
        // which the Value setter clamps. Example: Width 130, Height 28, range 0..100 and Step 5
        // make the track run from 28 with width 100; x 61 gives raw 33, which rounds to 35.
        var raw = _minimum + (double)(x - track.Left) * (_maximum - _minimum) / track.Width;
        // A Step of zero or less is treated as 1, so the division is defined.
        var step = Math.Max(1, Step);
        Value = _minimum + (int)Math.Round((raw - _minimum) / step) * step;
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);
        Focus();
        if (e.Button == MouseButtons.Left) SetFromPointer(e.X);
        else if (e.Button == MouseButtons.Right) Value = DefaultValue;
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        if (e.Button == MouseButtons.Left) SetFromPointer(e.X);
    }

    protected override void OnMouseWheel(MouseEventArgs e)
    {
        base.OnMouseWheel(e);
        Value += e.Delta > 0 ? Step : -Step;
        // Marking the wheel event handled keeps it from also being passed on to the parent.
        if (e is HandledMouseEventArgs handled) handled.Handled = true;
    }

    /// <summary>
    /// Without this, the arrow keys would be used to move focus and would never reach OnKeyDown.
    /// </summary>
    protected override bool IsInputKey(Keys keyData) =>
        keyData is Keys.Left or Keys.Right or Keys.Up or Keys.Down || base.IsInputKey(keyData);

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        if (e.KeyCode is Keys.Right or Keys.Up) Value += Step;
        else if (e.KeyCode is Keys.Left or Keys.Down) Value -= Step;
        else return;
        e.Handled = true;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        g.Clear(Parent?.BackColor ?? BackColor);
        var accent = Icon == SliderIcon.Speed ? Color.FromArgb(0, 122, 255) : Color.FromArgb(255, 149, 0);
        using var accentBrush = new SolidBrush(accent);
        // The icon: a dial for speed, a sun-like disc for brightness.
        var icon = new Rectangle(3, 3, Height - 8, Height - 8);
        if (Icon == SliderIcon.Speed)
        {
            using var pen = new Pen(accent, 2);
            g.DrawArc(pen, icon, 180, 180);
            g.DrawLine(pen, icon.Left + icon.Width / 2, icon.Top + icon.Height / 2, icon.Right - 2, icon.Top + 2);
        }
        else
        {
            g.FillEllipse(accentBrush, icon);
        }

        var track = Track;
        g.FillRectangle(Brushes.Gainsboro, track);
        // The filled length is the value's share of the track width. An empty or inverted range
        // leaves the track unfilled rather than dividing by zero.
        var filled = _maximum > _minimum ? (int)((long)track.Width * (_value - _minimum) / (_maximum - _minimum)) : 0;
        g.FillRectangle(accentBrush, track.Left, track.Top, filled, track.Height);
        TextRenderer.DrawText(g, $"{_value}%", Font, new Rectangle(track.Left, 0, track.Width, track.Top),
            ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.Bottom);
    }
}

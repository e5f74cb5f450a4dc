/*
 * A transparent control with a hand cursor that draws one image stretched over its client area.
 * While the pointer is over it, the image becomes HoverImage and a translucent dark wash can be
 * added. Mouse enter and leave set a hover flag and invalidate the control, and OnPaint reads that
 * flag to choose what to draw.
 */
using System.ComponentModel;

namespace Calriro.Controls;

/// <summary>A clickable image: <see cref="HoverImage"/> shows while the pointer is over it.</summary>
[DesignerCategory("Code")]
public class ImageButton : Control
{
    /// <summary>
    /// Black at alpha 40 of 255, so the shading darkens whatever shows through the transparent
    /// background without hiding it.
    /// </summary>
    private static readonly Brush s_hoverBrush = new SolidBrush(Color.FromArgb(40, 0, 0, 0));
    private Image? _normalImage;
    private bool _hover;

    public ImageButton()
    {
        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
            | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor, true);
        BackColor = Color.Transparent;
        Cursor = Cursors.Hand;
    }

    [DefaultValue(null)]
    public Image? NormalImage
    {
        get => _normalImage;
        set { _normalImage = value; Invalidate(); }
    }

    /// <summary>Shown instead of <see cref="NormalImage"/> while hovered; null keeps the normal one.</summary>
    [DefaultValue(null)]
    public Image? HoverImage { get; set; }

    /// <summary>Whether a hovered button also gets a shaded background.</summary>
    [DefaultValue(true)]
    public bool HoverBackground { get; set; } = true;

    protected override void OnMouseEnter(EventArgs e)
    {
        _hover = true;
        Invalidate();
        base.OnMouseEnter(e);
    }

    protected override void OnMouseLeave(EventArgs e)
    {
        _hover = false;
        Invalidate();
        base.OnMouseLeave(e);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        if (_hover && HoverBackground)
            e.Graphics.FillRectangle(s_hoverBrush, ClientRectangle);
        // The normal image is used when HoverImage is null. Either image is stretched to
        // ClientRectangle, so its aspect ratio follows the control's size.
        var image = _hover && HoverImage is not null ? HoverImage : _normalImage;
        if (image is not null)
            e.Graphics.DrawImage(image, ClientRectangle);
    }
}

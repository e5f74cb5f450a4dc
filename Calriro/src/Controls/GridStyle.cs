namespace Calriro.Controls;

/// <summary>The drawing style shared by <see cref="CellGrid"/> and <see cref="DemoStrip"/>.</summary>
internal static class GridStyle
{
    public static readonly Color Background = Color.FromArgb(0x1E, 0x1E, 0x1E);

    public static readonly Pen LinePen = new(Color.FromArgb(0x55, 0x55, 0x55));

    public static readonly Brush HeaderBrush = new SolidBrush(Color.FromArgb(0xE8, 0xE8, 0xE8));

    /// <summary>Translucent, so the selected cells still show through.</summary>
    public static readonly Brush SelectionBrush = new SolidBrush(Color.FromArgb(90, 0x33, 0x99, 0xFF));

    public static readonly Brush BackgroundBrush = new SolidBrush(Background);

    public static readonly StringFormat Center = new()
    {
        Alignment = StringAlignment.Center,
        LineAlignment = StringAlignment.Center,
    };
}

/// <summary>The colour of each LED level, from off (0) to full brightness (15).</summary>
internal static class LedPalette
{
    private static readonly Brush[] s_brushes = Enumerable.Range(0, 16)
        .Select(level => (Brush)new SolidBrush(Color.FromArgb(
            40 + level * 215 / 15, 40 + level * 160 / 15, 40 - level * 40 / 15)))
        .ToArray();

    /// <summary>Levels above 15 draw as 15.</summary>
    public static Brush BrushFor(byte level) => s_brushes[Math.Min(level, (byte)15)];
}

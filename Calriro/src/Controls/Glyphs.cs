using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Calriro.Controls;

/// <summary>
/// Small custom-drawn glyphs rendered with antialiasing onto a bitmap of
/// the requested size and cached, so repeated paints reuse the same image.
/// </summary>
internal static class Glyphs
{
    /// <summary>Cache key includes the name, size and ARGB colour. Stored as
    /// static so the same Bitmap is reused across invalidation cycles.</summary>
    private static readonly Dictionary<(string name, int size, int argb), Bitmap> s_cache = new();

    /// <summary>Restore glyph: an open ring with an arrowhead at the end of
    /// the arc. Rendered at <paramref name="size"/> px on a transparent canvas
    /// using SmoothingMode.AntiAlias, with the arrowhead drawn by
    /// FillPolygon. Cached after the first call.</summary>
    public static Bitmap Restore(int size, Color color)
    {
        return Get("restore", size, color, (g, s, c) =>
        {
            // Ring centered + outlined with a round-capped pen.
            float cx = s / 2f, cy = s / 2f;
            float radius = s * 0.31f;
            // The floor keeps small icons legible. At 16 px: radius 4.96, pen max(1.4, 1.88) =
            // 1.88, arrow length 4.33.
            float penW = Math.Max(1.4f, s / 8.5f);
            using var pen = new Pen(c, penW) { StartCap = LineCap.Round, EndCap = LineCap.Round };

            // Gap ≈ 80° centered at top. Clockwise from upper-left
            // (~310°) to upper-right (~230°).
            float start = 310f, sweep = 280f;
            g.DrawArc(pen, cx - radius, cy - radius, radius * 2, radius * 2, start, sweep);

            // Arrowhead at sweep-end, pointing perpendicular to the radius.
            double endRad = (start + sweep) * Math.PI / 180;
            // The arc ends at 310 + 280 = 590°, which is 230°. The end point sits on the ring
            // there.
            float ax = cx + (float)Math.Cos(endRad) * radius;
            float ay = cy + (float)Math.Sin(endRad) * radius;
            // Unit tangent in the direction of travel: GDI+ angles increase clockwise because y
            // points down, so (-sin, cos) follows the sweep.
            float perpX = -(float)Math.Sin(endRad);
            float perpY =  (float)Math.Cos(endRad);
            float ext = penW * 2.3f;
            var tip    = new PointF(ax + perpX * ext,            ay + perpY * ext);
            // The base corners sit either side of the ring along the radius, at 0.66 of the tip
            // length, so the head straddles the stroke.
            var base1  = new PointF(ax - perpY * ext * 0.66f,    ay + perpX * ext * 0.66f);
            var base2  = new PointF(ax + perpY * ext * 0.66f,    ay - perpX * ext * 0.66f);
            using var brush = new SolidBrush(c);
            g.FillPolygon(brush, new[] { tip, base1, base2 });
        });
    }

    private static Bitmap Get(string name, int size, Color color,
                              Action<Graphics, int, Color> draw)
    {
        // Colours with equal ARGB share an entry, even if one is named and one is not.
        var key = (name, size, color.ToArgb());
        // Cached bitmaps are shared and kept for the process lifetime, so callers must not dispose
        // them.
        if (s_cache.TryGetValue(key, out Bitmap? bmp)) return bmp;

        var result = new Bitmap(size, size);
        result.SetResolution(96, 96);
        using (Graphics g = Graphics.FromImage(result))
        {
            g.SmoothingMode     = SmoothingMode.AntiAlias;
            draw(g, size, color);
        }
        s_cache[key] = result;
        return result;
    }
}

/*
 * Makes random sparks. On each frame an idle column lights with a Density-percent chance, jumps to
 * Brightness and fades in even steps toward Background over Fade frames before it can light again.
 */
using System.ComponentModel;
using Calriro.Core.Models;

namespace Calriro.Core.Effects;

/// <summary>
/// Sao lắp lánh với xác suất khởi phát, tốc độ hồi sáng và dập tắt riêng.
/// </summary>
public sealed class TwinkleEffect : RandomEffect
{
    public TwinkleEffect(int columnCount, byte background = 0, byte brightness = 15,
        byte frames = 40, byte density = 20, byte fade = 4, byte seed = 1)
        : base(BuiltInEffectType.SaoLapLanh, columnCount, frames, seed)
    {
        Background = background;
        Brightness = brightness;
        Density = density;
        Fade = fade;
        Delay = 3;
    }

    [DisplayName("Mật độ"), NumericRange(1, 100)]
    public byte Density { get; set; }

    [DisplayName("Dài đuôi"), NumericRange(1, 15)]
    public byte Fade { get; set; }

    protected override CellMatrix? GenerateCore()
    {
        if (Brightness <= Background || Frames < 1 || Fade < 1) return null;
        var random = CreateRandom();
        var value = CreateBackground(Frames);
        var energy = new int[ColumnCount];
        var range = Brightness - Background;
        for (var frame = 0; frame < Frames; frame++)
        {
            for (var column = 0; column < ColumnCount; column++)
            {
                // The random draw happens only for idle columns, so the sequence of draws depends
                // on earlier sparks.
                if (energy[column] == 0 && random.Next(100) < Density) energy[column] = Fade;
                if (energy[column] == 0) continue;
                // Fade 4 over 0..15 gives 15, 11, 7, 3, and the column can light again on the next
                // frame.
                value[frame, column] = (byte)(Background + range * energy[column] / Fade);
                energy[column]--;
            }
        }
        return value;
    }
}

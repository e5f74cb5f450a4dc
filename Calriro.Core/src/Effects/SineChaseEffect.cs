/*
 * Draws a raised cosine across the columns and moves it by one Steps-th of a wavelength per row.
 * After Steps rows the wave has shifted exactly one wavelength, so the loop repeats without a
 * jump. Reverse moves the wave the other way.
 */
using System.ComponentModel;
using Calriro.Core.Models;

namespace Calriro.Core.Effects;

/// <summary>
/// Sóng sin dòng theo thời gian.
/// </summary>
public sealed class SineChaseEffect : BuiltInEffect
{
    public SineChaseEffect(int columnCount, byte background = 0, byte brightness = 15,
        byte steps = 16, bool reverse = false)
        : base(BuiltInEffectType.SongSinChay, columnCount)
    {
        Background = background;
        Brightness = brightness;
        Steps = steps;
        Reverse = reverse;
        // The default wavelength is the column count clamped to 2..64, which gives one full wave
        // across the strip.
        Wavelength = (byte)Math.Clamp(columnCount, 2, 64);
        Delay = 2;
    }

    [DisplayName("Bước sóng"), NumericRange(2, 64)]
    public byte Wavelength { get; set; }

    [DisplayName("Số bước"), NumericRange(2, 64)]
    public byte Steps { get; set; }

    [DisplayName("Chiều ngược")]
    public bool Reverse { get; set; }

    protected override CellMatrix? GenerateCore()
    {
        if (Brightness <= Background || Wavelength < 2 || Steps < 2) return null;
        var value = CreateBackground(Steps);
        var amplitude = Brightness - Background;
        var direction = Reverse ? -1 : 1;
        for (var step = 0; step < Steps; step++)
        {
            var phase = direction * step / (double)Steps;
            for (var column = 0; column < ColumnCount; column++)
            {
                var angle = 2d * Math.PI * (column / (double)Wavelength - phase);
                // (1 - cos)/2 runs from 0 to 1, so angle 0 gives Background and angle pi gives
                // Brightness. On row 0 that is the column half a wavelength from the start.
                var level = Background + amplitude * (1d - Math.Cos(angle)) / 2d;
                value[step, column] = (byte)Math.Round(level, MidpointRounding.AwayFromZero);
            }
        }
        return value;
    }
}

/*
 * Builds a seeded flicker: every column starts at Brightness and, frame by frame, moves one level
 * toward a random target between the low bound and Brightness. It picks a new target each time the
 * column's hold counter runs out, and each column keeps its own target and counter, so the columns
 * flicker independently.
 */
using System.ComponentModel;
using Calriro.Core.Models;

namespace Calriro.Core.Effects;

/// <summary>
/// Nền sáng lung linh với bước tăng giảm độc lập cho từng cột.
/// </summary>
public sealed class CandleEffect : RandomEffect
{
    public CandleEffect(int columnCount, byte background = 0, byte brightness = 15,
        byte frames = 60, byte amplitude = 6, byte smooth = 3, byte seed = 1)
        : base(BuiltInEffectType.NenLungLinh, columnCount, frames, seed)
    {
        Background = background;
        Brightness = brightness;
        Amplitude = amplitude;
        Smooth = smooth;
        Delay = 2;
    }

    [DisplayName("Biên độ"), NumericRange(1, 15)]
    public byte Amplitude { get; set; }

    [DisplayName("Mượt"), NumericRange(1, 15)]
    public byte Smooth { get; set; }

    protected override CellMatrix? GenerateCore()
    {
        // Returns null when there is no flicker range, no frames or no usable hold length.
        if (Brightness <= Background || Frames < 1 || Smooth < 1) return null;
        // With Brightness 15 and Amplitude 6, targets fall in 9..15; a larger Amplitude stops at
        // Background.
        var low = Math.Max(Background, Brightness - Amplitude);
        var random = CreateRandom();
        var value = CreateBackground(Frames);
        var current = new int[ColumnCount];
        var target = new int[ColumnCount];
        var hold = new int[ColumnCount];
        for (var column = 0; column < ColumnCount; column++)
        {
            current[column] = target[column] = Brightness;
            // Random first holds of 1..Smooth stop the columns from all picking new targets on the
            // same frame.
            hold[column] = random.Next(1, Smooth + 1);
        }
        for (var frame = 0; frame < Frames; frame++)
        {
            for (var column = 0; column < ColumnCount; column++)
            {
                if (--hold[column] <= 0)
                {
                    target[column] = random.Next(low, Brightness + 1);
                    hold[column] = Smooth;
                }
                // A column moves at most one level per frame and stays within the target range,
                // because it starts at Brightness.
                current[column] += current[column] < target[column] ? 1 :
                    current[column] > target[column] ? -1 : 0;
                value[frame, column] = (byte)current[column];
            }
        }
        return value;
    }
}

/*
 * Builds a square matrix with one frame per column, whose first frame or first column holds a
 * 0..15 ramp. Every later slice copies the previous one shifted by one with wraparound, so the
 * ramp rotates around the strip. Direction decides whether the ramp is laid across frames or
 * across columns, which turns the rotation the other way.
 */
using System.ComponentModel;
using Calriro.Core.Models;

namespace Calriro.Core.Effects;

/// <summary>
/// Dải độ sáng tăng dần, dịch vòng qua các cột theo từng bước.
/// </summary>
public sealed class RotatingGradientEffect : BuiltInEffect
{
    public RotatingGradientEffect(int columnCount, byte background = 0,
        byte brightness = 15, bool direction = false)
        : base(BuiltInEffectType.VienSaoBang, columnCount)
    {
        Direction = direction;
        Brightness = brightness;
        Background = background;
        Delay = 2;
    }

    [DisplayName("Chiều chạy")]
    public bool Direction { get; set; }

    protected override CellMatrix? GenerateCore()
    {
        var size = ColumnCount;
        var value = new CellMatrix(size, size);
        // With fewer than three columns the matrix is returned unfilled.
        if (size < 3) return value;
        var step = 15f / (size - 1);
        for (var index = 0; index < size; index++)
        {
            // The cast truncates: 5 columns give step 3.75 and levels 0, 3, 7, 11, 15.
            var level = (byte)Math.Round(step * index, 2);
            if (Direction) value[0, index] = level;
            else value[index, 0] = level;
        }
        for (var frame = 1; frame < size; frame++)
        {
            if (Direction)
            {
                value[frame, 0] = value[frame - 1, size - 1];
                for (var column = 1; column < size; column++)
                    value[frame, column] = value[frame - 1, column - 1];
            }
            else
            {
                value[0, frame] = value[size - 1, frame - 1];
                for (var row = 1; row < size; row++)
                    value[row, frame] = value[row - 1, frame - 1];
            }
        }
        return value;
    }
}

/*
 * Sends a meteor with a fading tail from the centre out to both ends, or from both ends in to the
 * centre. Only half the columns are drawn, and each cell is mirrored to the other side. One pass
 * takes the half-width plus the tail length in rows, and Repeat passes are stacked in one matrix.
 */
using System.ComponentModel;
using Calriro.Core.Models;

namespace Calriro.Core.Effects;

/// <summary>
/// Sao băng lấy trung tâm làm gốc. Mỗi hàng phản chiếu qua hai phía.
/// </summary>
public sealed class SymmetricMeteorEffect : BuiltInEffect
{
    public SymmetricMeteorEffect(int columnCount, byte background = 0, byte brightness = 15,
        byte tailLength = 4, byte repeat = 2, bool fromCenter = true)
        : base(BuiltInEffectType.SaoBangTuGiua, columnCount)
    {
        Background = background;
        Brightness = brightness;
        TailLength = tailLength;
        Repeat = repeat;
        FromCenter = fromCenter;
        Delay = 3;
    }

    [DisplayName("Dài đuôi"), NumericRange(0, 15)]
    public byte TailLength { get; set; }

    [DisplayName("Lặp lại"), NumericRange(1, 20)]
    public byte Repeat { get; set; }

    [DisplayName("Từ giữa")]
    public bool FromCenter { get; set; }

    protected override CellMatrix? GenerateCore()
    {
        if (Brightness <= Background || Repeat < 1) return null;
        // With 8 columns and tail 4, a pass is 4 + 4 = 8 rows, so Repeat 2 gives 16 rows.
        var height = SymmetricRun.HalfCount(ColumnCount) + TailLength;
        var value = CreateBackground(height * Repeat);
        for (var split = 0; split < Repeat; split++)
            for (var phase = 0; phase < height; phase++)
                SymmetricRun.DrawTail(
                    value, split * height + phase, phase,
                    ColumnCount, TailLength, Brightness, Background, FromCenter);
        return value;
    }
}

/// <summary>Cấu trúc được nhóm sao băng tái sử dụng chung.</summary>
internal static class SymmetricRun
{
    public static int HalfCount(int columns) => (columns + 1) / 2;

    public static void DrawTail(CellMatrix value, int row, int phase, int columns,
        int tailLength, byte brightness, byte background, bool fromCenter)
    {
        var half = HalfCount(columns);
        var range = brightness - background;
        for (var age = 0; age <= tailLength; age++)
        {
            // source is where the head was age rows ago; positions outside the half are skipped.
            var source = phase - age;
            if (source < 0 || source >= half) continue;
            // Integer levels fall evenly from brightness: tail 4 over 0..15 gives 15, 12, 9, 6, 3.
            var level = (byte)(background + range * (tailLength + 1 - age) / (tailLength + 1));
            // From the centre, 7 columns start at column 3 on both sides, while 8 columns start at
            // 3 and its mirror 4.
            var position = fromCenter ? (columns - 1) / 2 - source : source;
            value[row, position] = level;
            value[row, columns - 1 - position] = level;
        }
    }
}

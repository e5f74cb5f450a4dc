/*
 * Fills whole rows with levels stepping by Step from Background toward Brightness, rising,
 * falling, or rising then falling as _mode chooses. GenerateCore sizes the matrix, WriteRamp
 * writes the stepped levels, and FillRow then forces each peak row to exactly Brightness.
 */
using System.ComponentModel;
using Calriro.Core.Models;

namespace Calriro.Core.Effects;

/// <summary>Sáng dần / tắt dần (SangDan, ToiDan, SangDanTatDan).</summary>
public sealed class DimmerEffect : BuiltInEffect
{
    private readonly DimmerMode _mode;

    public DimmerEffect(
        int columnCount,
        DimmerMode mode,
        byte background = 0,
        byte brightness = 15,
        byte step = 1)
        : base(mode switch
        {
            DimmerMode.FadeIn => BuiltInEffectType.SangDan,
            DimmerMode.FadeOut => BuiltInEffectType.ToiDan,
            _ => BuiltInEffectType.SangDanTatDan,
        }, columnCount)
    {
        _mode = mode;
        Brightness = brightness;
        Background = background;
        Step = step;
    }

    [DisplayName("Bước")]
    public byte Step { get; set; }

    protected override CellMatrix? GenerateCore()
    {
        // Brightness is capped at 15 and Step must lie between 1 and 15. Returning null leaves the
        // previous Value in place.
        if (Brightness <= Background || Brightness > 15 || Step > 15 || Step < 1)
        {
            return null;
        }
        // Background 0, Brightness 15, Step 1 gives 16 rows. Step 4 gives 15 / 4 + 1 = 4, plus one
        // for the remainder 15 % 4 = 3, so 5 rows.
        var rowCount = (Brightness - Background) / Step + 1;
        if ((Brightness - Background) % Step != 0)
        {
            rowCount++;
        }
        if (_mode == DimmerMode.FadeInOut)
        {
            rowCount *= 2;
        }
        var result = CreateBackground(rowCount);

        switch (_mode)
        {
            case DimmerMode.FadeIn:
                WriteRamp(result, rowCount, row => row);
                // The ramp stops once another Step would pass Brightness, so with Step 4 the last
                // row would stay at 12; this call sets it to 15.
                FillRow(result, rowCount - 1, Brightness);
                break;
            case DimmerMode.FadeOut:
                WriteRamp(result, rowCount, row => rowCount - 1 - row);
                FillRow(result, 0, Brightness);
                break;
            case DimmerMode.FadeInOut:
                // Each half holds one full ramp: rows 0 to half - 1 climb, and rows rowCount - 1
                // down to half climb in reverse, so both middle rows end at Brightness.
                var half = rowCount / 2;
                WriteRamp(result, half, row => row);
                FillRow(result, half - 1, Brightness);
                WriteRamp(result, half, row => rowCount - 1 - row);
                FillRow(result, half, Brightness);
                break;
        }
        return result;
    }

    private void WriteRamp(CellMatrix value, int count, Func<int, int> rowOf)
    {
        var level = Background;
        for (var i = 0; i < count; i++)
        {
            FillRow(value, rowOf(i), (byte)level);
            // Testing against Brightness - Step before adding keeps level from passing Brightness;
            // when Step exceeds Brightness, level never moves.
            if (level <= Brightness - Step)
            {
                level += Step;
            }
        }
    }

    private void FillRow(CellMatrix value, int row, byte level)
    {
        for (var j = 0; j < ColumnCount; j++)
        {
            value[row, j] = level;
        }
    }
}

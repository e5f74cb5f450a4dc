using System.ComponentModel;
using Calriro.Core.Models;

namespace Calriro.Core.Effects;

/// <summary>
/// Chấm chéo 45 độ từ trái sang phải hoặc phải sang trái.
/// </summary>
public sealed class DotSweepEffect : BuiltInEffect
{
    private readonly bool _fromRight;

    public DotSweepEffect(int columnCount, bool fromRight,
        byte background = 0, byte brightness = 15, byte thickness = 1)
        : base(fromRight ? BuiltInEffectType.SangDiemTuPhai : BuiltInEffectType.SangDiemTuTrai, columnCount)
    {
        _fromRight = fromRight;
        Brightness = brightness;
        Background = background;
        Thickness = thickness;
        Delay = 3;
    }

    [DisplayName("Dày nét")]
    public byte Thickness { get; set; }

    protected override CellMatrix? GenerateCore()
    {
        var size = ColumnCount;
        var value = CreateBackground(size);
        // One row per column, lighting column index and the Thickness - 1 after it up to the last
        // column; with _fromRight the rows run in reverse so the dot travels the other way.
        // Thickness 0 leaves only background.
        for (var index = 0; index < size; index++)
        {
            for (var thickness = 0; thickness < Thickness && index + thickness < size; thickness++)
                value[_fromRight ? size - index - 1 : index, index + thickness] = Brightness;
        }
        return value;
    }
}

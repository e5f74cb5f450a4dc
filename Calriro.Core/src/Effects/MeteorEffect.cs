/*
 * Turns the shared tail profile into a straight meteor. The profile is clamped and sorted
 * ascending, and unless reverseTail is set it is reversed, so each column shows its brightest
 * level first and then fades. With reverseTail each column ramps up and then cuts off.
 */
using Calriro.Core.Models;

namespace Calriro.Core.Effects;

/// <summary>
/// Sao băng chạy thẳng, có thể làm ngược chiều đuôi và chọn trái/phải.
/// </summary>
public sealed class MeteorEffect(int columnCount, bool leftToRight, byte background = 0, byte brightness = 15,
    byte spacing = 0, byte runners = 3, byte tailLength = 8, bool reverseTail = false) : TailEffect(
    reverseTail ? (leftToRight ? BuiltInEffectType.SaoBangDaoTuTrai : BuiltInEffectType.SaoBangDaoTuPhai)
        : leftToRight ? BuiltInEffectType.SaoBangTuTrai : BuiltInEffectType.SaoBangTuPhai,
    columnCount, background, brightness, spacing, runners, tailLength)
{
    private readonly bool _leftToRight = leftToRight;
    private readonly bool _reverseTail = reverseTail;

    protected override CellMatrix? GenerateCore()
    {
        if (Brightness <= Background) return null;
        var tail = ComputeTail();
        ClampTail(tail);
        tail.Sort();
        if (!_reverseTail) tail.Reverse();
        return Render(tail, _leftToRight);
    }
}

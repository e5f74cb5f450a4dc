/*
 * Mirrors the shared tail profile into a rising-then-falling hump with a single peak and renders
 * it as one or more runners.
 */
using Calriro.Core.Models;

namespace Calriro.Core.Effects;

/// <summary>
/// Độ sáng dạng sóng: đuôi sáng dần về giữa rồi tối dần đối xứng.
/// </summary>
public sealed class WaveEffect(int columnCount, byte background = 0, byte brightness = 15,
    byte spacing = 0, byte runners = 1, byte tailLength = 8, bool leftToRight = false)
    : TailEffect(BuiltInEffectType.LuonSong, columnCount, background, brightness, spacing, runners, tailLength)
{
    private readonly bool _leftToRight = leftToRight;

    protected override CellMatrix? GenerateCore()
    {
        var tail = ComputeTail();
        ClampTail(tail);
        tail.Sort();
        if (tail.Count < 2) return null;
        // Tail 8 over 0..15 sorts to 0, 1, 3, ..., 15. Dropping the 0 and mirroring gives 1, 3,
        // ..., 15, 13, ..., 1.
        tail.RemoveAt(0);
        var fullTail = new List<int>(tail);
        tail.RemoveAt(tail.Count - 1);
        tail.Remove(0);
        tail.Reverse();
        fullTail.AddRange(tail);
        return Render(fullTail, _leftToRight);
    }
}

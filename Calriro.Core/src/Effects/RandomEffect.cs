/*
 * Shared base for the random effects, holding the frame count and the seed.
 */
using System.ComponentModel;
using Calriro.Core.Models;

namespace Calriro.Core.Effects;

/// <summary>
/// Nền hai nhóm hiệu ứng ngẫu nhiên.
/// </summary>
public abstract class RandomEffect(BuiltInEffectType type, int columnCount,
    byte frames, byte seed) : BuiltInEffect(type, columnCount)
{
    [DisplayName("Số khung"), NumericRange(4, 255)]
    public byte Frames { get; set; } = frames;

    [DisplayName("Mã ngẫu nhiên"), NumericRange(0, 255)]
    public byte Seed { get; set; } = seed;

    /// <summary>
    /// A new generator on each call restarts the sequence, so equal settings give the same pattern
    /// every time.
    /// </summary>
    protected Random CreateRandom() => new(Seed);
}

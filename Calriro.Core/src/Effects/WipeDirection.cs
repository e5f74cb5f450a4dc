/*
 * Wipe origins; left and right need one row per column, the others about half.
 */
namespace Calriro.Core.Effects;

public enum WipeDirection
{
    FromLeft,
    FromRight,
    FromCenter,
    FromBothSides,
}

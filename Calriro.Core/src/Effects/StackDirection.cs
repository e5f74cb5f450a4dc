/*
 * Three starting sides for stacking effects, with values 0 to 2.
 */
namespace Calriro.Core.Effects;

public enum StackDirection
{
    FromLeft,
    FromRight,
    FromBothSides,
}

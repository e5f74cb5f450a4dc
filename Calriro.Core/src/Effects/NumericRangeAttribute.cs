namespace Calriro.Core.Effects;

/// <summary>
/// Khoảng giá trị hợp lệ của một thuộc tính số.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class NumericRangeAttribute(int minimum, int maximum) : Attribute
{
    /// <summary>
    /// Both bounds are inclusive, as the 0..15 brightness and 1..255 delay uses show.
    /// </summary>
    public int Minimum { get; } = minimum;
    public int Maximum { get; } = maximum;
}

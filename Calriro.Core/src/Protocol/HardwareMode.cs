namespace Calriro.Core.Protocol;

/// <summary>Hardware family of the display.</summary>
public enum HardwareMode
{
    /// <summary>
    /// Values follow declaration order, so V60 is 3 and comes after V90.
    /// </summary>
    V80,

    V82,

    V90,

    V60,

    Unknown,

    Verification,
}

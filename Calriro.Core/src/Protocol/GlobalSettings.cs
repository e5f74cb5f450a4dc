namespace Calriro.Core.Protocol;

/// <summary>
/// Độ sáng tổng và tốc độ tổng (phần trăm), cùng cách đổi sang byte gửi xuống thanh LED.
/// </summary>
public readonly record struct GlobalSettings(int BrightnessPercent, int SpeedPercent)
{
    /// <summary>
    /// Brightness byte: 100% gives 16 and 20% gives 0; 47% rounds down to 5, which reads back as
    /// 45%.
    /// </summary>
    public const int BrightnessMin = 20;
    public const int BrightnessMax = 100;
    public const int BrightnessDefault = 100;

    /// <summary>
    /// Speed byte: 20% gives 127, 100% gives 79 and 200% gives 19.
    /// </summary>
    public const int SpeedMin = 20;
    public const int SpeedMax = 200;
    public const int SpeedDefault = 100;

    public static GlobalSettings Default => new(BrightnessDefault, SpeedDefault);

    /// <summary>Byte độ sáng là độ sáng%/5 − 4, đổi về phần trăm là (byte + 4) × 5.</summary>
    public byte BrightnessByte => (byte)(BrightnessPercent / 5 - 4);

    /// <summary>Byte tốc độ, giảm dần theo tốc độ%.</summary>
    public byte SpeedByte => (byte)(127 - ((SpeedPercent - SpeedMin) / 5) * 3);

    /// <summary>
    /// Speed comes first here but second in the constructor; nothing clamps, so speed 200 gives
    /// −100%.
    /// </summary>
    public static GlobalSettings FromDevice(byte speed, byte brightness) =>
        new(
            (brightness + 4) * 5,
            ((127 - speed) / 3) * 5 + SpeedMin);

}

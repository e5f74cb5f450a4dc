namespace Calriro.Core.Protocol;

/// <summary>Command bytes of the device protocol.</summary>
public enum DeviceCommand : byte
{
    /// <summary>
    /// Explicit values keep each command's byte fixed even if members are reordered.
    /// </summary>
    NoCommand = 0x00,
    Reset = 0x01,
    ReadRom = 0x02,
    ReadFlash = 0x03,
    UpdateFlash = 0x04,
    StartSendData = 0x05,
    UpdateSpeedBrightness = 0x06,
    ReadHardwareInfo = 0x07,
}

namespace Calriro.Launcher;

/// <summary>
/// Control.LogicalToDeviceUnits for runtimes whose Windows Forms lacks it (Mono): logical units are
/// 96-DPI pixels, scaled to the screen's DPI. Imported with a global using static, so the unqualified
/// calls inside the controls and forms bind here.
/// </summary>
internal static class DpiScaling
{
    private static readonly float s_scale = ReadScale();

    public static int LogicalToDeviceUnits(int value) => (int)Math.Round(value * s_scale);

    private static float ReadScale()
    {
        using var screen = Graphics.FromHwnd(IntPtr.Zero);
        return screen.DpiX > 0 ? screen.DpiX / 96f : 1f;
    }
}

namespace Calriro.Controls;

/// <summary>
/// The one shared timer that drives every group's demo strip, so all previews advance together.
/// It runs while anything listens.
/// </summary>
internal static class PreviewClock
{
    /// <summary>40 ms, the same rate as the preview window: about 25 frames per second.</summary>
    private static readonly System.Windows.Forms.Timer s_timer = CreateTimer();

    private static EventHandler? s_tick;

    public static event EventHandler Tick
    {
        add
        {
            s_tick += value;
            s_timer.Start();
        }
        remove
        {
            s_tick -= value;
            if (s_tick is null) s_timer.Stop();
        }
    }

    private static System.Windows.Forms.Timer CreateTimer()
    {
        var timer = new System.Windows.Forms.Timer { Interval = 40 };
        timer.Tick += (sender, e) => s_tick?.Invoke(sender, e);
        return timer;
    }
}

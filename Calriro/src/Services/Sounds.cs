using System.Media;

namespace Calriro.Services;

/// <summary>The sounds that end a transfer.</summary>
public static class Sounds
{
    public static void PlaySuccess() => SystemSounds.Asterisk.Play();

    public static void PlayFail() => SystemSounds.Hand.Play();
}

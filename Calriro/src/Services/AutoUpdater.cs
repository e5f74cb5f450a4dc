using System.Configuration;
using System.Net;

namespace Calriro.Services;

/// <summary>
/// Checks the update address (the UpdateUrl setting in app.config) for the newest version's text and
/// tells the user when it is newer than this one. When not silent it also tells that this version is
/// current, or that the check failed.
/// </summary>
public static class AutoUpdater
{
    private const string Title = "Cập nhật phần mềm";

    /// <param name="address">The address to read; null reads the UpdateUrl setting.</param>
    public static async Task CheckAsync(IWin32Window owner, bool silent, string? address = null)
    {
        address ??= ConfigurationManager.AppSettings["UpdateUrl"];
        string remote;
        try
        {
            if (string.IsNullOrWhiteSpace(address)) throw new WebException("No update address is set.");
            using var client = new WebClient { Encoding = System.Text.Encoding.UTF8 };
            remote = (await client.DownloadStringTaskAsync(new Uri(address))).Trim();
        }
        catch (Exception ex) when (ex is WebException or UriFormatException or IOException)
        {
            if (!silent)
                MessageBox.Show(owner, $"Không kiểm tra được cập nhật:\n{ex.Message}", Title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }

        if (AppVersion.IsNewerThanCurrent(remote))
            MessageBox.Show(owner, $"Đã có phiên bản mới: V{remote}\nPhiên bản đang dùng: V{AppVersion.Display}", Title,
                MessageBoxButtons.OK, MessageBoxIcon.Information);
        else if (!silent)
            MessageBox.Show(owner, $"Bạn đang dùng phiên bản mới nhất (V{AppVersion.Display})", Title,
                MessageBoxButtons.OK, MessageBoxIcon.Information);
    }
}

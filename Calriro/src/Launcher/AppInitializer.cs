using System.Drawing;
using System.Windows.Forms;

namespace Calriro.Launcher;

internal static class AppInitializer
{
	public static void Initialize()
	{
		global::System.Windows.Forms.Application.EnableVisualStyles();
		global::System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(defaultValue: false);
#if NET
		global::System.Windows.Forms.Application.SetHighDpiMode(HighDpiMode.SystemAware);
		global::System.Windows.Forms.Application.SetDefaultFont(new Font(new FontFamily("Segoe UI"), 9f));
#endif
	}
}

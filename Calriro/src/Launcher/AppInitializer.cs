using System.Drawing;
using System.Windows.Forms;

namespace Calriro.Launcher;

internal static class AppInitializer
{
	public static void Initialize()
	{
		Application.EnableVisualStyles();
		Application.SetCompatibleTextRenderingDefault(defaultValue: false);
#if NET
		Application.SetHighDpiMode(HighDpiMode.SystemAware);
		Application.SetDefaultFont(new Font(new FontFamily("Segoe UI"), 9f));
#endif
	}
}

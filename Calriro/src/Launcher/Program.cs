/*
 * Starts the desktop app: it applies the shared WinForms setup, sends unhandled exceptions to a
 * message box, then runs the main form with an optional file from the command line.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Calriro.Forms;

namespace Calriro.Launcher;

internal static class Program
{
    [STAThread]
    private static void Main(string[] args)
    {
        AppInitializer.Initialize();
        // CatchException sends UI-thread exceptions to the ThreadException handler below, which
        // shows the error and keeps the message loop running.
        Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
        Application.ThreadException += delegate(object sender, ThreadExceptionEventArgs e)
        {
            HandleException(e.Exception);
        };
        // Covers exceptions raised outside the UI message loop, for example on worker threads.
        AppDomain.CurrentDomain.UnhandledException += delegate(object sender, UnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject is Exception ex)
            {
                HandleException(ex);
            }
        };
        // Opens the first argument that names an existing file; when no argument does, path is
        // null and the form opens with no file.
        string? path = args.FirstOrDefault(File.Exists);
        Application.Run(new MainForm(path));
    }

    private static void HandleException(Exception ex)
    {
        MessageBox.Show("Đã xảy ra lỗi không mong muốn:\n" + ex.Message, "Calriro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
    }
}

using System.Runtime.InteropServices;
using RentalApp.Forms;

/// <summary>
/// Applies visual styles, GDI+ text rendering and system-aware DPI scaling before any form is
/// created.
/// </summary>
internal static class ApplicationConfiguration
{
    public static void Initialize()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        Application.SetHighDpiMode(HighDpiMode.SystemAware);
    }
}

/// <summary>
/// The .NET Framework 4.8 Windows Forms that this program builds for has no DPI modes, so only the
/// one that Initialize asks for is declared here.
/// </summary>
internal enum HighDpiMode
{
    SystemAware
}

internal static class ApplicationHighDpiExtensions
{
    extension(Application)
    {
        /// <summary>
        /// On Windows the process becomes system-DPI-aware. Mono on X11 has no DPI modes, so
        /// elsewhere nothing changes and false is returned.
        /// </summary>
        public static bool SetHighDpiMode(HighDpiMode mode) =>
            Environment.OSVersion.Platform == PlatformID.Win32NT && SetProcessDPIAware();
    }

    [DllImport("user32.dll")]
    private static extern bool SetProcessDPIAware();
}

namespace RentalApp
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            ApplicationConfiguration.Initialize();
            // Only the login form is passed here, so the message loop ends when it closes.
            Application.Run(new LoginForm());
        }
    }
}

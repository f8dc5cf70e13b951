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

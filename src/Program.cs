/*
 * Starts the editor by applying the application configuration, then running MainForm until closed.
 */
namespace SimplePad
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            ApplicationConfiguration.Initialize();
            Application.Run(new MainForm());
        }
    }
}

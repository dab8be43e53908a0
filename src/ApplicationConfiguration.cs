/*
 * Applies the start-up settings that Program.Main asks for before the first form is created.
 */
namespace SimplePad
{
    internal static class ApplicationConfiguration
    {
        public static void Initialize()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
        }
    }
}

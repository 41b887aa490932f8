/*
 * Sets up WinForms rendering and runs the device check before any window exists. With --debug it
 * first shows the diagnostics dialog modally, then runs the main form.
 */
using System.Windows.Forms;

namespace HS125
{
    internal static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            DeviceGuard.EvaluateAtStartup();

            // Diagnostika zařízení (okno samo za sebe) před hlavním oknem
            if (args.Contains("--debug"))
            {
                using var dbg = new DeviceDebugForm();
                dbg.ShowDialog();
            }

            Application.Run(new MainForm());
        }
    }
}

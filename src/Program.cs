/*
 * Entry point that applies the shared UI settings and then runs MainForm's message loop on an STA
 * thread until that form closes.
 */
using TordeRa.Forms;

namespace TordeRa;

internal static class Program
{
    [STAThread]
    private static void Main()
    {
        ApplicationConfiguration.Initialize();
        Application.Run(new MainForm());
    }
}

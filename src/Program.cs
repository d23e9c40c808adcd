/*
 * Picks OSType from Eto's platform checks, taking anything neither Windows nor macOS as Linux, and
 * runs MainDialog for it on Windows Forms.
 */
using Eto;
using Eto.Forms;
using System;

namespace SerialConnection
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            OSType osType = EtoEnvironment.Platform.IsWindows ? OSType.Windows
                : EtoEnvironment.Platform.IsMac ? OSType.MacOS : OSType.Linux;
            new Application(Platforms.WinForms).Run(new MainDialog(osType));
        }
    }
}

/*
 * Starts the chosen build from a subfolder of the current directory and supplies the exit handlers
 * the windows attach to. Both closeApp overloads just end the Windows Forms application.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Diagnostics;

namespace Obratia
{
    class Launcher
    {
        public void launchApp(String architecture)
        {
            architecture = getBestArchitecture(architecture);
            Process.Start(Directory.GetCurrentDirectory() + "\\" + architecture + "\\obratia.exe");
        }

        /// <summary>
        /// Prefers x64 whenever its executable exists. "x64" without one falls back to "x86", "x86"
        /// with one becomes "x64", and other values pass through unchanged.
        /// </summary>
        public static String getBestArchitecture(String architecture)
        {
            if (architecture == "x64")
                if (!File.Exists(Directory.GetCurrentDirectory() + "\\x64\\obratia.exe"))
                    architecture = "x86";

            if (architecture == "x86")
                if (File.Exists(Directory.GetCurrentDirectory() + "\\x64\\obratia.exe"))
                    architecture = "x64";

            return architecture;
        }

        public void closeApp(object sender, CancelEventArgs e)
        {
            System.Windows.Forms.Application.Exit();
        }

        public void closeApp(object sender, EventArgs e)
        {
            System.Windows.Forms.Application.Exit();
        }
    }
}

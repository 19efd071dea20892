/*
 * Picks a launch path at startup. An argument of install or normal, with leading dashes stripped,
 * goes straight to installing or launching. With no argument, it waits for internet, then either
 * launches directly or updates first. The shared architecture and appLoaded state keep the build
 * consistent and stop a second launch.
 */
using System;
using System.Windows.Forms;

namespace Obratia
{
    class Program
    {
        public static String architecture = "x86"; // is assumed until proven otherwise

        public static bool appLoaded = false;

        public static Checker checker = new Checker();

        private static bool internetIsBack = false;

        private static Timer timerInternetChecker;
        private static DownloadForm formNoInternet;
        private static Downloader downloader = new Downloader();

        public static String[] parameters;

        public static void Main(String[] args)
        {
            architecture = checker.getArchitecture();
            parameters = args;
            // Any other first argument matches neither option, and the launcher exits without
            // doing anything.
            if (parameters.Length > 0)
            {
                String option = parameters[0].TrimStart(new Char[] { '-' });
                if (option == "install")
                    installLoad();
                if (option == "normal")
                    normalLoad();
            }
            else runApp();
        }

        public static void runApp()
        {
            if (checker.CheckForInternetConnection())
            {
                if (checker.isRunning())
                    isRunning();
                else
                    isNotRunning();
            }
            else
                noInternet();
        }

        public static void isRunning()
        {
            if (checker.filesAvailableToRun(architecture))
                loadApp();
            else
            {
                MessageBox.Show("Failed to start obratia (app already running)");
            }
        }

        public static void isNotRunning()
        {
            // When an update is needed, the downloader is given the detected architecture and the
            // app is not launched here.
            if (checker.needToUpdate(architecture))
            {
                downloader.architecture = architecture;
                downloader.updateApp(false);
            }
            else
            {
                loadApp();
            }
        }

        /// <summary>
        /// The timer is started before the dialog opens because noInternetForm blocks in
        /// ShowDialog. The dialog's message loop is what lets the Windows Forms timer tick once a
        /// second.
        /// </summary>
        public static void noInternet()
        {
            timerInternetChecker = new Timer();
            timerInternetChecker.Tick += new EventHandler(internetChecker_Tick);
            timerInternetChecker.Interval = 1000; // in miliseconds
            timerInternetChecker.Start();
            formNoInternet = new DownloadForm();
            formNoInternet.noInternetForm();
        }

        static void internetChecker_Tick(object sender, EventArgs e)
        {
            // internetIsBack makes sure only the first successful check restarts.
            // Application.Restart starts a fresh launcher that runs runApp again from the top.
            if (checker.CheckForInternetConnection() && !internetIsBack)
            {
                internetIsBack = true;
                timerInternetChecker.Stop();
                Application.Restart();
            }
        }

        /// <summary>
        /// appLoaded guards normalLoad, so a path that reaches loadApp twice starts the app only
        /// once.
        /// </summary>
        public static void loadApp()
        {
            if (!appLoaded)
                normalLoad();
        }

        public static void normalLoad()
        {
            new Launcher().launchApp(architecture);
            appLoaded = true;
        }

        public static void installLoad()
        {
            downloader.architecture = architecture;
            downloader.updateApp(true);
        }
    }
}

/*
 * Answers the questions Program asks before it picks a path: the OS architecture, whether the
 * update server answers, whether the app is already running, whether its executable is there and
 * whether the installed files still match the server's manifest. The manifest,
 * <updateUrl><architecture>/files.txt, lists one file a line as md5sum prints it.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;

namespace Obratia
{
    class Checker
    {
        public static String updateUrl = ConfigurationManager.AppSettings["updateUrl"];

        public String getArchitecture()
        {
            if (Environment.Is64BitOperatingSystem)
                return "x64";
            return "x86";
        }

        public bool CheckForInternetConnection()
        {
            try
            {
                using (var client = new TimedWebClient())
                using (client.OpenRead(updateUrl))
                    return true;
            }
            catch (WebException)
            {
                return false;
            }
        }

        public bool isRunning()
        {
            // The launcher itself, Obratia.exe, goes by the same case-insensitive name.
            int self = Process.GetCurrentProcess().Id;
            return Process.GetProcessesByName("obratia").Any(p => p.Id != self);
        }

        public bool filesAvailableToRun(String architecture)
        {
            return File.Exists(installedPath(Launcher.getBestArchitecture(architecture), "obratia.exe"));
        }

        public bool needToUpdate(String architecture)
        {
            return getOutdatedFiles(architecture).Count > 0;
        }

        /// <summary>
        /// The manifest's paths, relative to the architecture folder, of the files that are missing
        /// from the current directory's architecture folder or whose MD5 differs.
        /// </summary>
        public static List<String> getOutdatedFiles(String architecture)
        {
            List<String> outdated = new List<String>();
            String manifest;
            using (var client = new TimedWebClient())
                manifest = client.DownloadString(updateUrl + architecture + "/files.txt");

            foreach (String line in manifest.Split(new Char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                String[] entry = line.TrimEnd('\r').Split(new String[] { "  " }, 2, StringSplitOptions.None);
                String file = installedPath(architecture, entry[1]);
                if (!File.Exists(file) || !String.Equals(md5(file), entry[0], StringComparison.OrdinalIgnoreCase))
                    outdated.Add(entry[1]);
            }
            return outdated;
        }

        /// <summary>
        /// Where a file of the manifest, given by its path relative to the architecture folder, is
        /// installed under the current directory.
        /// </summary>
        public static String installedPath(String architecture, String file)
        {
            return Directory.GetCurrentDirectory() + "\\" + architecture + "\\" + file.Replace('/', '\\');
        }

        private static String md5(String file)
        {
            using (var hash = MD5.Create())
            using (var stream = File.OpenRead(file))
                return BitConverter.ToString(hash.ComputeHash(stream)).Replace("-", "");
        }
    }
}

/*
 * Brings the current directory's architecture folder in line with the update server's manifest,
 * one file after another with asynchronous downloads so the window stays responsive. An install
 * shows the install window, a missing executable the repair window, and anything else updates from
 * the tray. When the last file is in, the app is started and the launcher ends.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace Obratia
{
    class Downloader
    {
        public String architecture;

        private Queue<String> files;
        private WebClient client;
        private Action close;

        public void updateApp(bool install)
        {
            files = new Queue<String>(Checker.getOutdatedFiles(architecture));
            if (files.Count == 0)
            {
                Program.loadApp();
                return;
            }
            client = new WebClient();
            client.DownloadFileCompleted += downloadNext;

            // The build methods block in ShowDialog, so the window is wired and the first download
            // started before one is called.
            if (install || !Program.checker.filesAvailableToRun(architecture))
            {
                DownloadForm form = new DownloadForm();
                client.DownloadProgressChanged += form.updateProgress;
                close = form.updateBox.Close;
                downloadNext(null, null);
                if (install)
                    form.installForm();
                else
                    form.buildCorruptForm();
            }
            else
            {
                TrayIcon tray = new TrayIcon();
                client.DownloadProgressChanged += (sender, e) =>
                    tray.PercentInfoItem.Text = "Obratia is updating: " + e.ProgressPercentage + "%";
                close = Application.Exit;
                downloadNext(null, null);
                Application.Run(tray);
            }
        }

        private void downloadNext(object sender, AsyncCompletedEventArgs e)
        {
            if (files.Count > 0)
            {
                String file = files.Dequeue();
                String path = Checker.installedPath(architecture, file);
                Directory.CreateDirectory(path.Substring(0, path.LastIndexOf('\\')));
                client.DownloadFileAsync(new Uri(Checker.updateUrl + architecture + "/" + file), path);
                return;
            }

            // In a window, closing it ends the launcher through its FormClosing handler.
            Program.loadApp();
            close();
        }
    }
}

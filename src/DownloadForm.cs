/*
 * Builds the launcher's modal status windows. One of three setup methods sets the message and the
 * progress bar's width or visibility, then passes sizes to buildBasicForm, which lays out the
 * shared form, label and bar and blocks in ShowDialog. The public updateProgress handler moves the
 * bar from download progress events. Closing the window by any means exits the whole application
 * through Launcher.
 */
using System.Drawing;
using System.ComponentModel;
using System.Net;
using System.Reflection;
using System.Windows.Forms;

namespace Obratia
{
    class DownloadForm
    {
        public Form updateBox = new Form();
        public ProgressBar progressbar = new ProgressBarEx();
        public Label downloadText = new Label();

        /// <summary>
        /// All positions and sizes are in pixels. Anything a caller wants changed on the label or
        /// bar must be set before calling, because ShowDialog does not return until the window
        /// closes.
        /// </summary>
        public void buildBasicForm(int width, int height, int textX, int textY, int textWidth, int textHeight,
            int progressbarHeight, int progressbarY)
        {
            updateBox.Text = "Obratia";
            updateBox.Width = width;
            updateBox.Height = height;
            updateBox.Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
            updateBox.MinimizeBox = false;
            updateBox.MaximizeBox = false;
            updateBox.BackColor = Color.White;
            updateBox.StartPosition = FormStartPosition.CenterScreen;
            updateBox.FormBorderStyle = FormBorderStyle.FixedSingle;

            downloadText.Width = textWidth;
            downloadText.Height = textHeight;
            downloadText.Location = new Point(textX, textY);
            updateBox.Controls.Add(downloadText);

            // The Style property must be set to Continuous
            // for the visual styles to be honored.
            // By default the Style property is
            // set to Block.
            progressbar.Height = progressbarHeight;
            progressbar.Value = 0;
            progressbar.Style = ProgressBarStyle.Continuous;
            progressbar.Minimum = 0;
            progressbar.Maximum = 100;
            progressbar.BackColor = Color.FromArgb(189, 190, 192);
            progressbar.ForeColor = Color.FromArgb(0, 131, 183);
            // Shifted left by the same 2 pixels that ProgressBarEx trims from each edge.
            progressbar.Location = new Point(-2, progressbarY);
            updateBox.Controls.Add(progressbar);

            // Any close, including the title-bar button, ends the application rather than just
            // this window.
            updateBox.FormClosing += closeApp;

            updateBox.ShowDialog();
        }

        public void buildCorruptForm()
        {
            downloadText.Text = "Your Obratia installation has become corrupt and needs to be repaired. Please wait while we download required files...";
            progressbar.Width = 300;
            buildBasicForm(300, 120, 13, 13, 250, 50, 20, 75);
        }

        public void noInternetForm()
        {
            downloadText.Text = "Waiting for an internet connection...";
            progressbar.Visible = false;
            buildBasicForm(300, 130, 13, 13, 250, 50, 20, 85);
        }

        public void installForm()
        {
            downloadText.Text = "Downloading required files...";
            downloadText.Font = new Font(new FontFamily("Arial"), 7, FontStyle.Bold);
            downloadText.ForeColor = Color.FromArgb(136, 137, 140);
            downloadText.BackColor = Color.Transparent;
            downloadText.TextAlign = ContentAlignment.BottomCenter;

            progressbar.Width = 600;

            // The image is read from a resource embedded in the executable, so no file on disk is
            // needed.
            updateBox.BackgroundImage = Image.FromStream(Assembly.GetExecutingAssembly().GetManifestResourceStream("Obratia.install.png"));


            buildBasicForm(600, 330, 0, updateBox.Bottom - 45, 600, 20, 50, 280);
        }

        /// <summary>
        /// Converts bytes received into a whole percentage for the 0 to 100 bar, so 512 of 2048
        /// bytes gives 25.
        /// </summary>
        public void updateProgress(object sender, DownloadProgressChangedEventArgs e)
        {
            double bytesIn = e.BytesReceived;
            double totalBytes = e.TotalBytesToReceive;

            double percentProgress = (bytesIn / totalBytes) * 100;
            // A total of -1 means the size is unknown, so the bar stays at zero.
            if (totalBytes == -1)
                percentProgress = 0;
            progressbar.Value = (int)percentProgress;
        }

        public void closeApp(object sender, CancelEventArgs e)
        {
            // Mono's Application.Exit raises FormClosing again, so the handler detaches first.
            updateBox.FormClosing -= closeApp;
            new Launcher().closeApp(sender, e);
        }
    }
}

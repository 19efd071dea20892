/*
 * Application context that shows a tray icon during an update. Its menu has a disabled item for
 * status text and a Cancel Update item that asks for confirmation.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using System.Drawing;

namespace Obratia
{
    class TrayIcon : ApplicationContext
    {
        public NotifyIcon trayIcon;
        public ToolStripMenuItem CloseMenuItem;
        public ToolStripMenuItem PercentInfoItem;
        private ContextMenuStrip TrayIconContextMenu;

        public TrayIcon()
        {
            // Hides the icon on exit so it does not linger in the tray.
            Application.ApplicationExit += new EventHandler(OnApplicationExit);
            InitializeComponent();
            trayIcon.Visible = true;
        }

        private void InitializeComponent()
        {
            trayIcon = new System.Windows.Forms.NotifyIcon();
            trayIcon.Text = "Obratia is updating";
            trayIcon.Icon = System.Drawing.Icon.ExtractAssociatedIcon(Assembly.GetExecutingAssembly().Location);
            trayIcon.Visible = true;
            trayIcon.DoubleClick += new System.EventHandler(TrayIcon_DoubleClick);
            trayIcon.Click += new EventHandler(TrayIcon_Click);

            TrayIconContextMenu = new ContextMenuStrip();
            CloseMenuItem = new ToolStripMenuItem();
            PercentInfoItem = new ToolStripMenuItem();
            TrayIconContextMenu.SuspendLayout();

            this.TrayIconContextMenu.Items.AddRange(new ToolStripItem[] {
                PercentInfoItem,
                CloseMenuItem});
            this.TrayIconContextMenu.Name = "TrayIconContextMenu";
            this.TrayIconContextMenu.Size = new System.Drawing.Size(153, 70);

            this.CloseMenuItem.Name = "CloseMenuItem";
            this.CloseMenuItem.Size = new System.Drawing.Size(152, 22);
            this.CloseMenuItem.Text = "Cancel Update";
            this.CloseMenuItem.Click += new System.EventHandler(CloseMenuItem_Click);

            this.PercentInfoItem.Name = "PercentInfoItem";
            this.PercentInfoItem.Size = new System.Drawing.Size(152, 22);
            this.PercentInfoItem.Text = "Obratia is updating";
            this.PercentInfoItem.Enabled = false;

            TrayIconContextMenu.ResumeLayout(false);
            trayIcon.ContextMenuStrip = TrayIconContextMenu;


            trayIcon.ShowBalloonTip(1000, "Obratia auto-update", "We are downloading an update while you work...",
                ToolTipIcon.None);
        }

        private void OnApplicationExit(object sender, EventArgs e)
        {
            trayIcon.Visible = false;
        }

        private void TrayIcon_DoubleClick(object Sender, EventArgs e)
        {
        }

        private void TrayIcon_Click(object Sender, EventArgs e)
        {
            // A single left click opens the same context menu at the cursor, not only a right
            // click.
            TrayIconContextMenu.Show(Cursor.Position.X, Cursor.Position.Y);
        }

        private void CloseMenuItem_Click(object Sender, EventArgs e)
        {
            // The second button, No, is the default, so pressing Enter keeps the update running.
            DialogResult result = MessageBox.Show("Do you really want to cancel the update?", "Are you sure?",
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);

            if (result == DialogResult.Yes)
            {
                Application.Exit();
            }
        }
    }
}

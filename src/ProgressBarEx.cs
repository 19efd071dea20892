/*
 * Lets the native control paint, then after each paint message clips the bar's region to the
 * client area shrunk 2 pixels per side, so a 300 by 20 bar shows only 296 by 16.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace Obratia
{
    class ProgressBarEx : ProgressBar
    {
        const int WmPaint = 0xF;

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);

            if (m.Msg != WmPaint)
                return;

            using (Graphics graphics = Graphics.FromHwnd(this.Handle))
            using (GraphicsPath path = new GraphicsPath())
            {
                Rectangle p = this.ClientRectangle;
                p.Inflate(-2, -2);
                path.AddRectangle(p);
                this.Region = new Region(path);
            }
        }
    }
}

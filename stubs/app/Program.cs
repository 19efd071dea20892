/*
 * Stand-in for the application the launcher starts as <arch>\obratia.exe, which is not part of
 * this project: it prints the folder it was started from and shows a window until it is closed.
 */
using System;
using System.Windows.Forms;

namespace Obratia.Stub
{
    class Program
    {
        public static void Main(String[] args)
        {
            String folder = Application.ExecutablePath;
            Console.WriteLine("obratia stand-in started from " + folder);
            Form window = new Form();
            window.Text = "obratia stand-in";
            window.Controls.Add(new Label { Text = "Started from " + folder, AutoSize = true });
            Application.Run(window);
        }
    }
}

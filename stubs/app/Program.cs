/*
 * Stand-in for the application the launcher starts as <arch>\obratia.exe, which is not part of
 * this project: it prints the path it was started by and shows a window until it is closed.
 */
using System;
using System.Windows.Forms;

namespace Obratia.Stub
{
    class Program
    {
        public static void Main(String[] args)
        {
            String path = Application.ExecutablePath;
            Console.WriteLine("obratia stand-in started from " + path);
            Form window = new Form();
            window.Text = "obratia stand-in";
            window.Controls.Add(new Label { Text = "Started from " + path, AutoSize = true });
            Application.Run(window);
        }
    }
}

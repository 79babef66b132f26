/*
 * Runs the setup window with visual styles on an STA message loop, and loads images embedded in
 * the running assembly.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace ElsaTec.Installer
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new SetupForm());
        }

        public static Image LoadImageResource(string fileName)
        {
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(fileName);
            // A missing resource name yields null, not an exception.
            if (stream == null) return null;
            return Image.FromStream(stream);
        }
    }
}

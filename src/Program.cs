/*
 * Sets up Windows Forms and runs the main window, with its settings file at
 * MidiOrganize/settings.txt in the user's roaming application data folder.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace MidiOrganize
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            string settingsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MidiOrganize", "settings.txt");
            Application.Run(new FormMain(settingsPath));
        }
    }
}

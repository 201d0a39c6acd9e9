using System;
using System.Windows.Forms;

namespace com.TORDATRA.DAXchecker
{
    static class Program
    {

        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			// MainForm takes no arguments, a folder, or a folder and file pattern.
			Application.Run(new MainForm(args));
		}

    }
}

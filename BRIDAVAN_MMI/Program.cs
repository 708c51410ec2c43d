/*
 * Opens the download window for the parameters file named by the first argument. With no argument,
 * it prints the usage and exits.
 */
using System;
using System.Windows.Forms;

namespace BRIDAVAN_MMI
{
    internal static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("BRIDAVAN_MMI + path of the xml configuration file ex: BRIDAVAN_MMI.exe c:\\parameters.xml");
                return;
            }
            Application.EnableVisualStyles();
            Application.Run(new DownloadForm(args[0]));
        }
    }
}

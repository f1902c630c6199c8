using System;
using System.IO;
using System.Windows.Forms;

namespace Manina.Windows.Forms
{
    static class Program
    {
        /// <summary>
        /// Shows the folder of the first argument, else the current folder, as a gallery.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            string folder = args.Length > 0 ? args[0] : Directory.GetCurrentDirectory();
            if (!Directory.Exists(folder))
            {
                MessageBox.Show("Folder " + folder + " does not exists!", "Error");
                return;
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new GalleryForm(Path.GetFullPath(folder)));
        }
    }
}

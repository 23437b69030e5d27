using System;
using System.Windows.Forms;
using ValraRen.Obvobex.Connection;

namespace ValraRen.ObvobexJobViewer
{
    public static class Program
    {
        /// <summary>
        /// Asks for a connection, then runs the main window on it.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            DatabaseConnection Connection;
            using (var Selector = new ConnectionSelectorForm(true))
            {
                // OK with nothing selected leaves no connection.
                if (Selector.ShowDialog() != DialogResult.OK || Selector.DatabaseConnection == null)
                    return;
                Connection = Selector.DatabaseConnection;
            }
            Application.Run(new ObvobexForm(Connection));
        }
    }
}

using System;
using System.Windows.Forms;
using RENVATIX;
using RENVATIX.Remote.Client;

namespace Examples
{
    /// <summary>
    /// OpenDatabase.exe [Open|Create|SaveAs] [name]: the SQL database dialog in that mode, with
    /// the servers that the database services' SQL browser answers; prints what was chosen.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            frmOpenDB.DbAdminTypes type = (frmOpenDB.DbAdminTypes)Enum.Parse(typeof(frmOpenDB.DbAdminTypes), args.Length > 0 ? args[0] : "Open", true);
            string name = args.Length > 1 ? args[1] : "";
            Application.EnableVisualStyles();

            // The browser client raises its answers on the thread of a control with a handle.
            Control owner = new Control();
            owner.CreateControl();
            using (MekmSqlBrowserClient browser = new MekmSqlBrowserClient(owner))
            using (frmOpenDB dialog = new frmOpenDB(false, true, null, null, "", "", type, browser, name))
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    Console.WriteLine("Cancelled");
                    return;
                }
                Console.WriteLine("Server: " + dialog.SelectedServer);
                Console.WriteLine(type == frmOpenDB.DbAdminTypes.Open ? "Database: " + dialog.SelectedDB : "New name: " + dialog.txtNewDatabase.Text);
            }
        }
    }
}

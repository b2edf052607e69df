/*
 * Chooses a service action from command-line switches, or opens the configuration form when none
 * is given.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace QuadeVel
{
  static class Program
  {
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    [STAThread]
    static void Main()
    {
      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);

      // Environment.CommandLine also holds the program path; uppercasing makes the switch checks
      // case-insensitive.
      string CmdLine = Environment.CommandLine.ToUpperInvariant().Trim();

      if (CmdLine.Contains("/INSTALL"))
      {
        InstService Service = new InstService("Mobile Obdario Database");
        // Quotes the path so a startup folder with spaces stays a single path.
        string svcPath = String.Format("\"{0}\"", Path.Combine(Application.StartupPath, "MekmDatabase.exe"));
        Console.WriteLine(Service.InstallService(svcPath, "Mobile Obdario Database VI.2").ToString());
      }
      else if (CmdLine.Contains("/UNINSTALL"))
      {
        InstService Service = new InstService("Mobile Obdario Database");
        // Stops the service before deleting it; the stop result is ignored.
        Service.StopService();
        Service.UninstallService();
      }
      else if (CmdLine.Contains("/STARTSERVICE"))
      {
        InstService Service = new InstService("Mobile Obdario Database");
        Service.StartService();
      }
      else if (CmdLine.Contains("/STOPSERVICE"))
      {
        InstService Service = new InstService("Mobile Obdario Database");
        Service.StopService();
      }
      else
        Application.Run(new frmDatabaseConfigMain());
    }
  }
}

using System.Configuration.Install;
using System.Management;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Windows.Forms;
using RENVATIX.Remote;

namespace RENVATIX.Remote.Server
{
    static class Program
    {
        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        static void Main()
        {
            System.ServiceProcess.ServiceBase.Run(new MobileObdarioDatabase());
         }
    }
}

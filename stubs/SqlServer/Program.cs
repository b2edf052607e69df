// Stand-in for Microsoft SQL Server, which can't be had on these machines; written from what the
// project sends. It listens on 127.0.0.1 only and speaks enough TDS for the SQL client of .NET
// Framework/Mono (see TdsServer.cs), answers the UDP instance lookup on port 1434 for a named
// instance, and registers its instance under HKLM\SOFTWARE\Microsoft\Microsoft SQL
// Server\Instance Names\SQL as an installed SQL Server does. Its settings (port, instance name,
// version, edition, SQL logins) and its state (databases with their files, logins, users, role
// members, backup and restore history) live in one XML file that it writes back after each change
// (ServerState.cs); each statement is answered from that state (SqlEngine.cs).
using System;
using System.IO;
using System.Threading;
using Microsoft.Win32;

namespace SqlServerStandIn
{
    public static class Program
    {
        /// <summary>
        /// Registers the instance as installed, then serves it until the process ends.
        /// </summary>
        public static TdsServer Start(ServerState state)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL"))
            {
                key.SetValue(state.InstanceName, "MSSQL" + state.Version.Split('.')[0] + "." + state.InstanceName);
            }
            return new TdsServer(state);
        }

        /// <summary>
        /// SqlServerStandIn.exe [settings and state file], standin.xml next to the program by
        /// default.
        /// </summary>
        static void Main(string[] args)
        {
            string file = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "standin.xml");
            ServerState state = ServerState.Load(file);
            using (Start(state))
            {
                Console.WriteLine("SQL Server stand-in " + Environment.MachineName + "\\" + state.InstanceName + " on 127.0.0.1:" + state.Port);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}

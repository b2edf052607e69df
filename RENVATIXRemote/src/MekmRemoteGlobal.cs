using System;
using System.Net.Sockets;
using Microsoft.Win32;
using System.Security;
using System.Security.Permissions;

namespace RENVATIX.Remote
{
	public static class MekmRemoteGlobal
	{
		#region "Ports"

		private const string PORTS_REGISTRY_KEY = "SOFTWARE\\MEKM Server";
		/// <summary>
		/// Indexed by the MekmPorts value, so entries must stay in the same order as the enum
		/// members and one entry must exist for each member.
		/// </summary>
		private static readonly int[] DefaultPort = new int[] {
		9060,
		0,
		9060,
		9061};
		/// <summary>
		///  Get the TCP port number of a local MEKM Server service from the Windows Registry, or the default value, if the key or 
		///  value don't exist in the Registry.
		/// </summary>
		/// <param name="MekmPort">The port to look-up.</param> 
		/// <returns>The port number.</returns>
        public static int GetMekmPortNumber(MekmPorts MekmPort)
        {
            var permission = new RegistryPermission(RegistryPermissionAccess.Read, @"HKEY_LOCAL_MACHINE\" + PORTS_REGISTRY_KEY);
            try
            {
                permission.Assert();
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(PORTS_REGISTRY_KEY))
                {
                    if (regKey != null)
                    {
                        // The registry value name is the enum member name. The cast throws if the
                        // stored value is not a DWORD, for example a string.
                        return (int)regKey.GetValue(MekmPort.ToString(), DefaultPort[Convert.ToInt32(MekmPort)]);
                    }
                }
            }
            finally
            {
                // Runs on every path, including the early return and any exception, so the assert
                // never outlives this call.
                CodeAccessPermission.RevertAssert();
            }

            // Reached only when the key is absent. An existing key with a missing value is handled
            // by the GetValue default above.
            return DefaultPort[Convert.ToInt32(MekmPort)];
        }

		/// <summary>
		/// These are the supported port numbers offered by MEKM Server
		/// </summary>
		public enum MekmPorts
		{
            /// <summary>
            /// The UDP port used to send queries to the MEKM SQL Browser
            /// </summary>
			MekmUdpSqlBrowserPort,
            /// <summary>
            /// The UDP port used when MEKM SQL Browser relays queries to the MEKM SQL HELPER
            /// </summary>
			MekmUdpSqlBrowserResponsePort,
            /// <summary>
            /// The TCP port used when MEKM SQL BROWSER contacts the MEKM SQL HELPER to check if the long-term link is still there
            /// </summary>
			MekmTcpNotifyServer,
            /// <summary>
            /// The TCP port used for the connection between MEKM SQL BROWSER and the MEKM SQL HELPER 
            /// </summary>
			MekmTcpSqlServerHelper
		}
		#endregion
	}
}

using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace RENVATIX.Remote.Client
{
  /// <summary>
  /// The SQL Server instances installed on this machine, as SQL Server's setup registers them.
  /// </summary>
  public static class EnumInstances
  {
    private const string INSTANCES_REGISTRY_KEY = @"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL";

    /// <summary>
    /// The default instance MSSQLSERVER is the machine name alone, another instance is
    /// MACHINE\NAME.
    /// </summary>
    public static string[] GetDataSourcesInternal()
    {
      List<string> result = new List<string>();
      using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(INSTANCES_REGISTRY_KEY))
      {
        if (regKey != null)
        {
          foreach (string instance in regKey.GetValueNames())
          {
            result.Add(instance.ToUpperInvariant() == "MSSQLSERVER" ? Environment.MachineName : Environment.MachineName + "\\" + instance);
          }
        }
      }
      return result.ToArray();
    }
  }
}

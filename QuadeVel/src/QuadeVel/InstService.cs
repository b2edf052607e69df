/*
 * Installs, removes, starts, stops and checks one Windows service whose name is fixed at
 * construction. Install, delete and the installed check go through WMI Win32_Service, while start
 * and stop use ServiceController. Every method builds its own WMI or controller object from the
 * stored name, so calls share no state beyond that name and may come in any order.
 */
using System;
using System.Management;
using System.ServiceProcess;

namespace QuadeVel
{
  public class InstService
  {
    /// <summary>
    /// Flag values of the Win32 service types, sent to Win32_Service.Create as the ServiceType
    /// argument.
    /// </summary>
    public enum ServiceType : uint
    {
      KernelDriver          = 0x00000001,
      FileSystemDriver      = 0x00000002,
      Adapter               = 0x00000004,
      RecognizerDriver      = 0x00000008,
      OwnProcess            = 0x00000010,
      ShareProcess          = 0x00000020,
      Interactive           = 0x00000100
    }
    /// <summary>
    /// Member names match the Win32_Service StartMode strings, which is why InstallService can send
    /// StartMode.Automatic.ToString().
    /// </summary>
    public enum StartMode
    {
      Boot                  = 0,
      System                = 1,
      Automatic             = 2,
      Manual                = 3,
      Disabled              = 4
    }
    /// <summary>
    /// Codes returned by Win32_Service methods; InstallService parses the numeric result into this
    /// enum.
    /// </summary>
    public enum ReturnValue
    {
      Success               = 0,
      NotSupported          = 1,
      AccessDenied          = 2,
      DependentServicesRunning = 3,
      InvalidServiceControl = 4,
      ServiceCannotAcceptControl = 5,
      ServiceNotActive      = 6,
      ServiceRequestTimeout = 7,
      UnknownFailure        = 8,
      PathNotFound          = 9,
      ServiceAlreadyRunning = 10,
      ServiceDatabaseLocked = 11,
      ServiceDependencyDeleted = 12,
      ServiceDependencyFailure = 13,
      ServiceDisabled       = 14,
      ServiceLogonFailure   = 15,
      ServiceMarkedForDeletion = 16,
      ServiceNoThread       = 17,
      StatusCircularDependency = 18,
      StatusDuplicateName   = 19,
      StatusInvalidName     = 20,
      StatusInvalidParameter= 21,
      StatusInvalidServiceAccount = 22,
      StatusServiceExists   = 23,
      ServiceAlreadyPaused  = 24,
      ServiceNotFound       = 25
    }
    public enum OnError
    {
      UserIsNotNotified     = 0,
      UserIsNotified        = 1,
      SystemRestartedLastGoodConfiguraion = 2,
      SystemAttemptStartWithGoodConfiguration = 3
    }
    public enum ServiceState
    {
      Running              = 0,
      Stopped              = 1,
      Paused               = 2,
      StartPending         = 3,
      StopPending          = 4,
      PausePending         = 5,
      ContinuePending      = 6
    }

    string ServiceName;

    public InstService(string ServiceName)
    {
      this.ServiceName = ServiceName;
    }
    /// <summary>
    /// Returns true when the named service answers InterrogateService, and false when WMI reports
    /// it as not found. Any other failure, such as access denied, is rethrown.
    /// </summary>
    public bool IsServiceInstalled()
    {
      string svcPath = String.Format("Win32_Service.Name='{0}'", ServiceName);
      using (ManagementObject service = new ManagementObject(new ManagementPath(svcPath)))
      {
        try
        {
          service.InvokeMethod("InterrogateService", null, null);
          return true;
        }
        catch (Exception e)
        {
          // The not-found case is recognised either by the exception text or by a
          // ManagementException carrying ManagementStatus.NotFound.
          if (e.Message.ToLower().Trim() == "not found")
            return false;

          if (e is ManagementException && ((ManagementException)e).ErrorCode == ManagementStatus.NotFound)
            return false;

          throw (e);
        }
      }
    }
    /// <summary>
    /// Calls the static Win32_Service.Create method and returns its code; for example, a result of
    /// 23 parses to StatusServiceExists.
    /// </summary>
    public ReturnValue InstallService(string svcPath, string svcDispName)
    {
      ManagementClass svcClass = new ManagementClass("Win32_Service");
      ManagementBaseObject inputParameters = svcClass.GetMethodParameters("create");
      inputParameters["Name"               ] = ServiceName;
      inputParameters["DisplayName"        ] = svcDispName;
      inputParameters["PathName"           ] = svcPath;
      inputParameters["ServiceType"        ] = ServiceType.OwnProcess;
      inputParameters["ErrorControl"       ] = OnError.UserIsNotNotified;
      // Create expects the start mode as text, so this sends "Automatic" rather than the number 2.
      inputParameters["StartMode"          ] = StartMode.Automatic.ToString();
      inputParameters["DesktopInteract"    ] = false;
      // Null StartName and StartPassword leave the account choice to Create.
      inputParameters["StartName"          ] = null;
      inputParameters["StartPassword"      ] = null;
      inputParameters["LoadOrderGroup"     ] = null;
      inputParameters["LoadOrderGroupDependencies"] = null;
      inputParameters["ServiceDependencies"] = null;
      try
      {
        using (ManagementBaseObject result = svcClass.InvokeMethod("create", inputParameters, null))
        {
          // Enum.Parse accepts the numeric string, so a code with no named member still parses,
          // just without a name.
          return (ReturnValue)Enum.Parse(typeof(ReturnValue), result["ReturnValue"].ToString());
        }
      }
      catch (Exception ex)
      {
        throw (ex);
      }
      finally
      {
        // Runs whether Create succeeds or throws, releasing both WMI objects.
        inputParameters.Dispose();
        svcClass.Dispose();
      }
    }
    /// <summary>
    /// Deletes the service through WMI and swallows every exception, so a missing service or denied
    /// access leaves no trace to the caller.
    /// </summary>
    public void UninstallService()
    {
      try
      {
        string svcPath = String.Format("Win32_Service.Name='{0}'", ServiceName);
        using (ManagementObject service = new ManagementObject(new ManagementPath(svcPath)))
          service.InvokeMethod("delete", null, null);
      }
      catch (Exception)
      {
      }
    }
    /// <summary>
    /// Calls Start only when the service is Stopped and does not wait for it to reach Running; a
    /// Start failure is swallowed.
    /// </summary>
    public void StartService()
    {
      using (ServiceController service = new ServiceController(ServiceName))
      {
        if (service.Status == ServiceControllerStatus.Stopped)
        {
          try
          {
            service.Start();
          }
          catch (Exception)
          {
          }
        }
      }
    }
    /// <summary>
    /// Returns true only if the service was Running and reached Stopped in time; a service that was
    /// already stopped or is missing yields false.
    /// </summary>
    public bool StopService()
    {
      try
      {
        using (ServiceController service = new ServiceController(ServiceName))
        {
          if (service.Status == ServiceControllerStatus.Running)
          {
            service.Stop();
            // Waits at most 15 seconds; on timeout WaitForStatus throws, and the catch below turns
            // that into false.
            service.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 0, 15));
            if (service.Status == ServiceControllerStatus.Stopped)
              return true;
            else
              return false;
          }
        }
      }
      catch (Exception)
      {
      }
      return false;
    }
  }
}

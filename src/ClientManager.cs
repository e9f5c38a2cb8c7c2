/*
 * Exposes COM-visible operations that stop or start the "sync" and "connect" services on a host
 * and report whether both are up. Each call creates its own Client and disposes it before
 * returning. Stop handles sync before connect, and Start handles connect before sync; in both, the
 * second service is touched only if the first succeeded.
 */
using System.Runtime.InteropServices;

namespace valvivex.drCloud.ClientManager
{
  [ComVisible(true)]
  [Guid("6FCFAF2E-B368-476B-8BB1-C8D99A214112")]
  public class ClientManager
  {
    private const string serviceNameConnect = "connect";
    private const string serviceNameSync = "sync";

    public bool Stop()
    {
      // Parameterless overloads target localhost.
      return Stop("localhost");
    }

    public bool Stop(string hostName)
    {
      using (var client = new Client(hostName))
      {
        return client.StopService(serviceNameSync)
          .OnSuccess(() => client.StopService(serviceNameConnect))
          .IsSuccess;
      }
    }

    public bool Start()
    {
      return Start("localhost");
    }

    public bool Start(string hostName)
    {
      using (var client = new Client(hostName))
      {
        return client.StartService(serviceNameConnect)
          .OnSuccess(() => client.StartService(serviceNameSync))
          .IsSuccess;
      }
    }

    public bool IsSynchronizationRunning(string hostName)
    {
      using(var client = new Client(hostName))
      {
        var syncServiceStatus = client.GetServiceStatus(serviceNameSync);
        var connectServiceStatus = client.GetServiceStatus(serviceNameConnect);
        // Starting and Stopping both count as running here, while a failed or unmatched status
        // read gives false.
        return !string.IsNullOrEmpty(syncServiceStatus) && syncServiceStatus != Client.ServiceStatusStopped
          && !string.IsNullOrEmpty(connectServiceStatus) && connectServiceStatus != Client.ServiceStatusStopped;
      }
    }
  }
}

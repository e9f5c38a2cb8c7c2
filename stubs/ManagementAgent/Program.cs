// Starts the management agent stand-in: dotnet run --project stubs/ManagementAgent --
// [--delay-ms N] [service=Status ...]; by default connect and sync, both Stopped, and 1000 ms.
using System;
using System.Collections.Generic;
using System.Threading;

namespace valvivex.drCloud.ClientManager.Stubs
{
  public static class Program
  {
    public static void Main(string[] args)
    {
      var delayMs = 1000;
      var services = new List<KeyValuePair<string, string>>();
      for (var i = 0; i < args.Length; i++)
      {
        if (args[i] == "--delay-ms")
        {
          delayMs = int.Parse(args[++i]);
          continue;
        }
        var pair = args[i].Split('=');
        services.Add(new KeyValuePair<string, string>(pair[0], pair[1]));
      }
      if (services.Count == 0)
      {
        services.Add(new KeyValuePair<string, string>("connect", "Stopped"));
        services.Add(new KeyValuePair<string, string>("sync", "Stopped"));
      }
      using (new ManagementAgent(services, delayMs))
      {
        Console.WriteLine("Management agent stand-in on http://localhost:9080/management/ (Ctrl+C ends it)");
        Thread.Sleep(Timeout.Infinite);
      }
    }
  }
}

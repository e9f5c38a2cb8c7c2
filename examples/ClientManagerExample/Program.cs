// Plays the COM caller: dotnet run --project examples/ClientManagerExample -- start|stop|status [hostName]
using System;
using valvivex.drCloud.ClientManager;

var manager = new ClientManager();
// With no second argument, start and stop use their overloads without a host, while status asks
// localhost.
var hostName = args.Length > 1 ? args[1] : null;
bool? result = (args.Length > 0 ? args[0] : null) switch
{
  "start" => hostName == null ? manager.Start() : manager.Start(hostName),
  "stop" => hostName == null ? manager.Stop() : manager.Stop(hostName),
  "status" => manager.IsSynchronizationRunning(hostName ?? "localhost"),
  _ => null
};
// Null means the command was missing or unknown, so the usage line is printed and the exit code is
// 1.
if (result == null)
{
  Console.Error.WriteLine("usage: start|stop|status [hostName]");
  return 1;
}
Console.WriteLine(result);
return 0;

/*
 * Drives a remote management HTTP endpoint to bring named services to a target state. StartService
 * and StopService read the current status, send a start or stop command only when needed, and then
 * poll until the target status appears. A status is read by fetching "dispatch", parsing the XML
 * and taking the content of the entry whose title matches the service name. Every HTTP call blocks
 * the calling thread, and HTTP errors come back as failed Results rather than exceptions.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace valvivex.drCloud.ClientManager
{
  internal class Client : IDisposable
  {
    /// <summary>
    /// One HttpClient per Client, released by Dispose; all requests are relative to the base
    /// address set in the constructor.
    /// </summary>
    private readonly HttpClient client;
    private const int port = 9080;

    public const string ServiceStatusStopped = "Stopped";
    public const string ServiceStatusStopping = "Stopping";
    public const string ServiceStatusStarted = "Started";
    public const string ServiceStatusStarting = "Starting";

    public Client(string hostName)
    {
      // The base address ends with a slash, so "dispatch" resolves to .../management/dispatch and
      // the empty URI used by Post targets .../management/ itself; each request may take up to one
      // minute.
      client = new HttpClient
      {
        BaseAddress = new Uri($"http://{hostName}:{port}/management/"),
        Timeout = new TimeSpan(0, 1, 0)
      };
    }

    public Result StopService(string serviceName)
    {
      var serviceStatus = GetServiceStatus(serviceName);
      switch (serviceStatus)
      {
        case ServiceStatusStopped:
          // il servizio è già fermo
          return Result.Success();
        case ServiceStatusStopping:
          // il servizio sta fermandosi quindi attendo che esso sia fermo
          return WaitForServiceStatusChange(serviceName, ServiceStatusStopped);
        // The stop command is sent only after the service reports Started, and the chain stops at
        // the first failed step.
        case ServiceStatusStarting:
          // il servizio si sta avviando quindi attendo che esso vada a regime quindi lo stoppo
          return WaitForServiceStatusChange(serviceName, ServiceStatusStarted)
            .OnSuccess(() => ExecuteStop(serviceName))
            .OnSuccess(() => WaitForServiceStatusChange(serviceName, ServiceStatusStopped));
        case ServiceStatusStarted:
          // il servizio è avviato quindi lo stoppo
          return ExecuteStop(serviceName)
            .OnSuccess(() => WaitForServiceStatusChange(serviceName, ServiceStatusStopped));
        default:
          // An empty status from a failed read, or null when no entry matches, matches no case and
          // lands here.
          return Result.Fail("Stato del servizio sconosciuto: " + serviceStatus);
      }
    }

    private Result ExecuteStop(string serviceName)
    {
      // The request body is the plain-text command "Stop,<name>", posted to the management root.
      var content = $"Stop,{serviceName}";
      return Post(string.Empty, content);
    }

    public Result StartService(string serviceName)
    {
      var serviceStatus = GetServiceStatus(serviceName);
      switch (serviceStatus)
      {
        case ServiceStatusStopped:
          // il servizio è fermo quindi lo avvio
          return ExecuteStart(serviceName)
            .OnSuccess(() => WaitForServiceStatusChange(serviceName, ServiceStatusStarted));
        case ServiceStatusStopping:
          // il servizio sta fermandosi quindi attendo che esso sia fermo, quindi lo avvio
          return WaitForServiceStatusChange(serviceName, ServiceStatusStopped)
            .OnSuccess(() => ExecuteStart(serviceName))
            .OnSuccess(() => WaitForServiceStatusChange(serviceName, ServiceStatusStarted));
        case ServiceStatusStarting:
          // il servizio si sta avviando quindi attendo che esso vada a regime
          return WaitForServiceStatusChange(serviceName, ServiceStatusStarted);
        case ServiceStatusStarted:
          // il servizio è già avviato
          return Result.Success();
        default:
          return Result.Fail("Stato del servizio sconosciuto: " + serviceStatus);
      }
    }

    private Result ExecuteStart(string serviceName)
    {
      var content = $"Start,{serviceName}";
      return Post(string.Empty, content);
    }

    /// <summary>
    /// Each check is a full GET of the status. An empty or null status never equals the target, so
    /// polling continues until the timeout. The elapsed time is checked only after a mismatch, and
    /// the loop sleeps 500 ms between checks, so a failure arrives after roughly 60 to 60.5 seconds
    /// plus request time. The message reports 60000 / 1000 = 60 seconds.
    /// </summary>
    private Result WaitForServiceStatusChange(string serviceName, string newServiceStatus)
    {
      var timeout = 60000;
      var watch = new Stopwatch();
      watch.Start();
      while (GetServiceStatus(serviceName) != newServiceStatus)
      {
        if (watch.ElapsedMilliseconds > timeout)
        {
          return Result.Fail($"Cambio di stato del servizio {serviceName} non avvenuto entro {timeout / 1000} secondi");
        }
        Thread.Sleep(500);
      }
      return Result.Success();
    }

    /// <summary>
    /// Returns an empty string when the request fails. A body that is not well-formed XML makes
    /// XDocument.Parse throw, and that exception reaches the caller.
    /// </summary>
    public string GetServiceStatus(string serviceName)
    {
      var response = Task.Run(() => Get("dispatch")).Result;
      if(response.Failure)
      {
        return string.Empty;
      }

      var doc = XDocument.Parse(response.Value);
      return ReadServiceStatus(doc, serviceName);
    }

    private string ReadServiceStatus(XDocument document, string serviceName)
    {
      try
      {
        // Elements are looked up in the root's default namespace so that entry, title and content
        // match when the document declares one.
        XNamespace ns = document.Root.GetDefaultNamespace();
        // An entry with no title element throws on .Value, which the catch below turns into an
        // empty string.
        var service = document.Root.Elements(ns + "entry").FirstOrDefault(x => x.Element(ns + "title").Value == serviceName);
        return service?.Element(ns + "content")?.Value;
      }
      catch (Exception)
      {
        return string.Empty;
      }
    }

    private Result<string> Get(string requestUri)
    {
      try
      {
        // Blocking on .Result wraps any exception in an AggregateException, so for network errors
        // and timeouts the failure text is that wrapper's message.
        var response = Task.Run(async () => await client.GetAsync(requestUri)).Result;
        // A non-2xx status throws here and is returned as a failure by the catch.
        response.EnsureSuccessStatusCode();
        return Result.Success(Task.Run(async () => await response.Content.ReadAsStringAsync()).Result);
      }
      catch (Exception ex)
      {
        return Result.Fail<string>(ex.Message);
      }
    }

    private Result Post(string requestUri, string content)
    {
      try
      {
        var stringContent = new StringContent(content);
        var response = Task.Run(async () => await client.PostAsync(requestUri, stringContent)).Result;
        response.EnsureSuccessStatusCode();
        return Result.Success();
      }
      catch (Exception ex)
      {
        return Result.Fail(ex.Message);
      }
    }

    public void Dispose()
    {      
      client.Dispose();
    }
  }
}

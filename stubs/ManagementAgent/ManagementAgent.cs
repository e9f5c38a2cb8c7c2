// Stand-in for the management agent that ClientManager talks to on port 9080: it keeps each
// service's status in memory, serves it as an Atom feed on GET dispatch and takes Start,<service>
// and Stop,<service> on POST. It is not the real agent.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace valvivex.drCloud.ClientManager.Stubs
{
  public class ManagementAgent : IDisposable
  {
    private static readonly XNamespace atom = "http://www.w3.org/2005/Atom";
    private readonly HttpListener listener = new HttpListener();
    private readonly ConcurrentDictionary<string, string> statuses = new ConcurrentDictionary<string, string>();
    private readonly int delayMs;

    public ManagementAgent(IEnumerable<KeyValuePair<string, string>> services, int delayMs)
    {
      this.delayMs = delayMs;
      foreach (var service in services)
      {
        statuses[service.Key] = service.Value;
        Complete(service.Key, service.Value);
      }
      listener.Prefixes.Add("http://localhost:9080/management/");
      listener.Prefixes.Add("http://127.0.0.1:9080/management/");
      listener.Start();
      Task.Run(Serve);
    }

    public string StatusOf(string serviceName)
    {
      return statuses[serviceName];
    }

    private async Task Serve()
    {
      while (listener.IsListening)
      {
        HttpListenerContext context;
        try
        {
          context = await listener.GetContextAsync();
        }
        catch (Exception) when (!listener.IsListening)
        {
          return;
        }
        using (var response = context.Response)
        {
          Handle(context.Request, response);
        }
      }
    }

    private void Handle(HttpListenerRequest request, HttpListenerResponse response)
    {
      var path = request.Url.AbsolutePath;
      if (request.HttpMethod == "GET" && path == "/management/dispatch")
      {
        var feed = new XElement(atom + "feed", statuses.Select(s =>
          new XElement(atom + "entry", new XElement(atom + "title", s.Key), new XElement(atom + "content", s.Value))));
        using (var writer = new StreamWriter(response.OutputStream))
        {
          writer.Write(feed.ToString());
        }
        return;
      }
      if (request.HttpMethod != "POST" || path != "/management/")
      {
        response.StatusCode = 404;
        return;
      }
      var body = new StreamReader(request.InputStream).ReadToEnd().Split(',');
      if (body.Length != 2 || !statuses.ContainsKey(body[1]) || (body[0] != "Start" && body[0] != "Stop"))
      {
        response.StatusCode = 400;
        return;
      }
      var status = body[0] == "Start" ? "Starting" : "Stopping";
      statuses[body[1]] = status;
      Complete(body[1], status);
      response.StatusCode = 202;
    }

    // Starting turns into Started and Stopping into Stopped after the delay, unless another
    // command has changed the status meanwhile.
    private void Complete(string serviceName, string status)
    {
      if (status == "Starting" || status == "Stopping")
      {
        var final = status == "Starting" ? "Started" : "Stopped";
        Task.Delay(delayMs).ContinueWith(t => statuses.TryUpdate(serviceName, final, status));
      }
    }

    public void Dispose()
    {
      listener.Close();
    }
  }
}

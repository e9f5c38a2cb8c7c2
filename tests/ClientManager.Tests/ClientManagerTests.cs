/*
 * Drives ClientManager against the in-memory agent on port 9080. Each test seeds the connect and
 * sync statuses, then checks both the returned boolean and the statuses the agent ends with.
 * Starting and Stopping settle into Started and Stopped only after the agent's delay, so the
 * asserts expect Start and Stop to return only once the services have settled.
 */
using System.Collections.Generic;
using valvivex.drCloud.ClientManager.Stubs;
using Xunit;

namespace valvivex.drCloud.ClientManager.Tests
{
  // The tests of this class run one after another, so no two agents listen on port 9080 at once.
  public class ClientManagerTests
  {
    private readonly ClientManager manager = new ClientManager();

    /// <summary>
    /// A null sync leaves that service out, so the agent answers its commands with 400 and omits it
    /// from the feed.
    /// </summary>
    private static ManagementAgent StartAgent(string connect, string sync, int delayMs = 100)
    {
      var services = new Dictionary<string, string> { ["connect"] = connect };
      if (sync != null)
      {
        services["sync"] = sync;
      }
      return new ManagementAgent(services, delayMs);
    }

    [Fact]
    public void StartReturnsWithBothServicesStarted()
    {
      // With a 500 ms delay, both services stay Starting for a while, so finding them Started
      // means Start waited.
      using (var agent = StartAgent("Stopped", "Stopped", 500))
      {
        Assert.True(manager.Start("localhost"));
        Assert.Equal("Started", agent.StatusOf("connect"));
        Assert.Equal("Started", agent.StatusOf("sync"));
      }
    }

    [Fact]
    public void StopReturnsWithBothServicesStopped()
    {
      using (var agent = StartAgent("Started", "Started"))
      {
        Assert.True(manager.Stop("localhost"));
        Assert.Equal("Stopped", agent.StatusOf("sync"));
        Assert.Equal("Stopped", agent.StatusOf("connect"));
      }
    }

    [Fact]
    public void SynchronizationRunsOnlyWhileNeitherServiceIsStopped()
    {
      using (StartAgent("Started", "Started"))
      {
        Assert.True(manager.IsSynchronizationRunning("localhost"));
      }
      using (StartAgent("Started", "Stopped"))
      {
        Assert.False(manager.IsSynchronizationRunning("localhost"));
      }
      using (StartAgent("Stopped", "Started"))
      {
        Assert.False(manager.IsSynchronizationRunning("localhost"));
      }
    }

    [Fact]
    public void NothingListeningMeansFailureAndNotRunning()
    {
      Assert.False(manager.Start());
      Assert.False(manager.IsSynchronizationRunning("localhost"));
    }

    [Fact]
    public void MissingSyncFailsStartAfterConnectAndStopBeforeConnect()
    {
      // Start is expected to fail only after connect is Started, and Stop to fail before it
      // touches connect.
      using (var agent = StartAgent("Stopped", null))
      {
        Assert.False(manager.Start());
        Assert.Equal("Started", agent.StatusOf("connect"));
        Assert.False(manager.Stop());
        Assert.Equal("Started", agent.StatusOf("connect"));
      }
    }

    [Fact]
    public void StopStopsASyncThatIsStarting()
    {
      // Sync is still Starting when Stop sets it to Stopping, so its pending TryUpdate to Started
      // fails and sync ends Stopped.
      using (var agent = StartAgent("Started", "Starting", 1000))
      {
        Assert.True(manager.Stop("localhost"));
        Assert.Equal("Stopped", agent.StatusOf("sync"));
        Assert.Equal("Stopped", agent.StatusOf("connect"));
      }
    }
  }
}

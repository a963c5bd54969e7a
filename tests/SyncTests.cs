/*
 * Checks the plug-in's server sync of settings within one process: a helper connects a peer while
 * acting as server, changes two synced entries, then turns client with its own local values and
 * replays the server's last package into a second peer. The tests then check which values the
 * client shows, what it gets back after ZNet.Shutdown, how the lock setting decides whether a
 * client's edit takes effect, and that a version mismatch stops the sync.
 */
using System.Reflection;
using Xunit;

namespace Hunting.Tests;

/// <summary>
/// One process plays the server, keeps what it sent a client, then turns client and receives it.
/// </summary>
public class SyncTests
{
    /// <summary>
    /// The order matters: the server values are set before isServer turns false, and the client's
    /// values before the package arrives, so those are what Shutdown restores.
    /// </summary>
    private static void SyncFromServer(float serverYieldFactor, string serverMeadows, Action? asClient = null)
    {
        ZNetPeer toClient = new();
        ZNet.instance.OnNewConnection(toClient);
        // The server sends again on each change of a synced entry; the last package counts.
        Plugin._huntingYieldFactor.Value = serverYieldFactor;
        Plugin._tier1Meadows.Value = serverMeadows;

        // The client's own values, 3 and Boar, are what it returns to when it leaves.
        ZNet.instance.m_isServer = false;
        Plugin._huntingYieldFactor.Value = 3f;
        Plugin._tier1Meadows.Value = "Boar";
        // The callback runs as client, before the client-side connection.
        asClient?.Invoke();
        ZNetPeer toServer = new();
        ZNet.instance.OnNewConnection(toServer);
        // Three packages reached the client peer: one on connecting and one for each changed
        // entry.
        Assert.Equal(3, toClient.m_rpc.m_sent.Count);
        (string method, ZPackage package) = toClient.m_rpc.m_sent[^1];
        toServer.m_rpc.Receive(method, package);
    }

    [Fact]
    public void AClientShowsTheServersValuesAndGetsItsOwnBackWhenItLeaves()
    {
        World.Load();
        SyncFromServer(4f, "Deer");

        Assert.Equal(4f, Plugin._huntingYieldFactor.Value);
        Assert.Equal("Deer", Plugin._tier1Meadows.Value);
        Assert.Contains("Deer", Plugin._CreatureList);
        Assert.DoesNotContain("Boar", Plugin._CreatureList);

        ZNet.instance.Shutdown();
        Assert.Equal(3f, Plugin._huntingYieldFactor.Value);
        Assert.Equal("Boar", Plugin._tier1Meadows.Value);
        Assert.DoesNotContain("Deer", Plugin._CreatureList);
    }

    [Fact]
    public void TheServersLockKeepsAClientsEditAsItsLocalValueOnly()
    {
        World.Load();
        SyncFromServer(4f, "Deer");
        // With the lock on by default, the client's edit stays local: 4 is shown, and 1.5 comes
        // back after Shutdown.
        Plugin._huntingYieldFactor.Value = 1.5f;
        Assert.Equal(4f, Plugin._huntingYieldFactor.Value);
        ZNet.instance.Shutdown();
        Assert.Equal(1.5f, Plugin._huntingYieldFactor.Value);

        // With the lock off, the same edit takes effect while connected.
        World.Load("[1- ServerSync]\nLock Configuration = Off\n");
        SyncFromServer(4f, "Deer");
        Plugin._huntingYieldFactor.Value = 1.5f;
        Assert.Equal(1.5f, Plugin._huntingYieldFactor.Value);
    }

    [Fact]
    public void AClientThatNeedsANewerServerIsNotSynced()
    {
        World.Load();
        // MinimumRequiredVersion is set through reflection on the private sync object, and the
        // finally block puts 1.3.0 back for later tests.
        object configSync = typeof(Plugin).GetField("_configSync", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!;
        FieldInfo minimumVersion = configSync.GetType().GetField("MinimumRequiredVersion")!;
        try
        {
            SyncFromServer(4f, "Deer", () => minimumVersion.SetValue(configSync, "1.4.0"));
        }
        finally
        {
            minimumVersion.SetValue(configSync, "1.3.0");
        }

        // Left unsynced, the client keeps 3 and Boar and prints both sides' versions.
        Assert.Equal(3f, Plugin._huntingYieldFactor.Value);
        Assert.Equal("Boar", Plugin._tier1Meadows.Value);
        Assert.Contains("the server runs version 1.3.0 and needs at least 1.3.0; this client runs 1.3.0 and needs at least 1.4.0", World.Printed);
    }
}

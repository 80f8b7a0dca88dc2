using System;
using System.IO;
using UnityEngine;
using Xunit;

// GogGalaxyManager and GalaxyInstance are static state, so every test of them stays in this class
// and each ends by destroying its manager.
public class GogGalaxyManagerTests
{
    static GogGalaxyManager NewManager(string clientID)
    {
        GogGalaxyManager manager = new GameObject().AddComponent<GogGalaxyManager>();
        manager.clientID = clientID;
        manager.clientSecret = "secret";
        return manager;
    }

    static string Logged(Action action)
    {
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return log.ToString();
    }

    [Fact]
    public void InitSignsIn()
    {
        GogGalaxyManager manager = NewManager("client");
        manager.Init();
        Assert.True(GogGalaxyManager.IsInitialized());
        Assert.Null(manager.MyGalaxyID);

        string log = Logged(() => manager.gameObject.SendMessage("Update"));

        Assert.NotNull(manager.MyGalaxyID);
        Assert.Contains("Requesting Stats and Achievements", log);
        UnityEngine.Object.Destroy(manager.gameObject);
    }

    [Fact]
    public void InitFailsWithoutClientID()
    {
        GogGalaxyManager manager = NewManager("");

        string log = Logged(manager.Init);

        Assert.Contains("Failed to initialize GOG Galaxy", log);
        Assert.False(GogGalaxyManager.IsInitialized());
        UnityEngine.Object.Destroy(manager.gameObject);
    }
}

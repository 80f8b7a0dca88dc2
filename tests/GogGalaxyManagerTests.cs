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

    /// <summary>
    /// Swaps Console.Out only for the call and restores it even if the action throws, then returns
    /// everything written meanwhile; the stub's Debug methods write there.
    /// </summary>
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
        // The ID is still unset right after Init; the asserts below expect it once one Update has
        // run.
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

        // Init must log the failure rather than throw, since an exception here would escape Logged
        // and fail the test.
        string log = Logged(manager.Init);

        Assert.Contains("Failed to initialize GOG Galaxy", log);
        Assert.False(GogGalaxyManager.IsInitialized());
        UnityEngine.Object.Destroy(manager.gameObject);
    }

    [Fact]
    public void QueuedAchievementsUnlockOnceStatsAreRetrieved()
    {
        GogGalaxyManager manager = NewManager("client");
        manager.Init();
        manager.AddAchievementToQueue("first");
        manager.AddAchievementToQueue("second");
        manager.AddAchievementToQueue("first");

        string log = Logged(() =>
        {
            // Unlocking before stats are retrieved must be logged as a failure, not thrown.
            manager.SetAchievement("early");
            for (int frame = 0; frame < 4; frame++)
            {
                manager.gameObject.SendMessage("Update");
            }
        });

        Assert.Contains("Achievement early could not be unlocked", log);
        // Splitting gives two pieces only when the message appears exactly once, so the duplicate
        // "first" must be tried a single time.
        Assert.Equal(2, log.Split("Trying to unlock achievement first").Length);
        Assert.Contains("Achievement \"first\" unlocked", log);
        Assert.Contains("Achievement \"second\" unlocked", log);
        UnityEngine.Object.Destroy(manager.gameObject);
    }

    [Fact]
    public void DestroyShutsDownSoANewManagerCanStart()
    {
        GogGalaxyManager manager = NewManager("client");
        manager.Init();
        // A second manager is running too, yet destroying the first must still leave Galaxy shut
        // down.
        GogGalaxyManager second = NewManager("client");
        second.Init();
        Assert.True(GogGalaxyManager.IsInitialized());
        manager.gameObject.SendMessage("Update");

        UnityEngine.Object.Destroy(manager.gameObject);

        Assert.False(GogGalaxyManager.IsInitialized());
        Assert.Null(manager.authListener);
        // The stub's ProcessData throws only while no service is set, so this shows Shutdown ran.
        Assert.Throws<Galaxy.Api.GalaxyInstance.Error>(() => Galaxy.Api.GalaxyInstance.ProcessData());
        GogGalaxyManager next = NewManager("client");
        next.Init();
        Assert.True(GogGalaxyManager.IsInitialized());
        UnityEngine.Object.Destroy(next.gameObject);
    }
}

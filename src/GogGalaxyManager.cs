/*
 * Wraps the GOG Galaxy SDK in one Unity component that starts it, signs the user in and unlocks
 * queued achievements. Init registers the first instance in a static field, starts the SDK with
 * the client credentials, creates the listeners and requests sign-in. Update then pumps SDK events
 * each frame. A successful sign-in stores the user's GalaxyID and requests stats, and the
 * retrieval callback sets a flag that lets Update flush the achievement queue. OnDestroy releases
 * the listeners and shuts the SDK down only for the registered, initialized instance.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Galaxy.Api;
using Helpers;

[DisallowMultipleComponent]
public class GogGalaxyManager : MonoBehaviour
{
    public string clientID;
    public string clientSecret;
    /// <summary>
    /// Set by the first Init call and read by the nested listeners, whose callbacks have no other
    /// route back to the component.
    /// </summary>
    static GogGalaxyManager Instance;

    bool isInitialized = false;

    public AuthenticationListener authListener;
    public GogServicesConnectionStateListener gogServicesConnectionStateListener;
    UserStatsAndAchievementsRetrieveListener achievementRetrieveListener;
    AchievementChangeListener achievementChangeListener;

    static GalaxyID myGalaxyID;
    public GalaxyID MyGalaxyID { get { return myGalaxyID;  } }

    /// <summary>
    /// Ids wait here until stats are retrieved; an id already queued is dropped on add.
    /// </summary>
    List<string> AchievementsQueue = new List<string>();

    /// <summary>
    /// Turns true on the first successful retrieval and never resets, so ids added later are
    /// flushed on the next frame.
    /// </summary>
    bool AchievementsRetrieved = false;

    public static bool IsInitialized()
    {
        return Instance != null && Instance.isInitialized;
    }

    void ListenersInit()
    {
        Listener.Create(ref authListener);
        Listener.Create(ref gogServicesConnectionStateListener);
        Listener.Create(ref achievementRetrieveListener);
        Listener.Create(ref achievementChangeListener);
    }

    void ListenersDispose()
    {
        Listener.Dispose(ref authListener);
        Listener.Dispose(ref gogServicesConnectionStateListener);
        Listener.Dispose(ref achievementRetrieveListener);
        Listener.Dispose(ref achievementChangeListener);
    }

    /// <summary>
    /// Not a Unity message, so it runs only when called. A second instance destroys its own
    /// GameObject. The first stays registered even if the SDK throws, but it is then left
    /// uninitialized, which stops Update and skips the shutdown in OnDestroy.
    /// </summary>
    public void Init()
    {
        if (Instance != null)
        {
            Destroy(gameObject);
        }
        else
        {
            Instance = this;

            try
            {
                GalaxyInstance.Init(new InitParams(clientID, clientSecret));
                ListenersInit();
                SignInGalaxy();
            }
            catch (GalaxyInstance.Error exc)
            {
                Debug.LogError("Failed to initialize GOG Galaxy: Error = " + exc.ToString(), this);
                return;
            }
                        
            Debug.LogError("Galaxy SDK was initialized", this);
            isInitialized = true;
        }
    }

    public void SignInGalaxy()
    {
        Debug.Log("Signing user in using Galaxy client...");
        try
        {
            GalaxyInstance.User().SignInGalaxy();
        }
        catch (GalaxyInstance.Error exc)
        {
            Debug.LogWarning("SignInGalaxy failed for reason " + exc);
        }
    }

    void OnDestroy()
    {
        // Only the registered instance clears the static slot, so destroying a duplicate leaves
        // the live manager in place.
        if (Instance != this)
        {
            return;
        }

        Instance = null;

        if (!isInitialized)
        {
            return;
        }

        ListenersDispose();
        GalaxyInstance.Shutdown(true);
    }
    

    public void AddAchievementToQueue(string id)
    {
        if(AchievementsQueue.Contains(id))
        {
            return;
        }

        AchievementsQueue.Add(id);
    }
    
    void Update()
    {
        if(!isInitialized)
        {
            return;
        }

        // Dispatches pending SDK events; the auth and retrieval listener callbacks run from here.
        GalaxyInstance.ProcessData();

        // Every queued id is tried once and the queue is cleared even when an unlock fails, so a
        // failed id is not tried again.
        if (AchievementsRetrieved)
        {
            foreach (string apiKey in AchievementsQueue)
            {
                SetAchievement(apiKey);
            }

            AchievementsQueue.Clear();
        }
    }

    public void StartStatsAndAchievements()
    {
        Debug.LogError("Requesting Stats and Achievements");
        try
        {
            GalaxyInstance.Stats().RequestUserStatsAndAchievements();
        }
        catch(GalaxyInstance.Error exc)
        {
            Debug.LogError("Achievements definitions could not be retrieved for reason: " + exc);
        }

    }

    /// <summary>
    /// Sets and stores each achievement right away, with one store call per id. An SDK error is
    /// logged for that id only, so the rest of a flush still runs.
    /// </summary>
    public void SetAchievement(string apiKey)
    {
        Debug.LogError("Trying to unlock achievement " + apiKey);

        try
        {
            GalaxyInstance.Stats().SetAchievement(apiKey);
            GalaxyInstance.Stats().StoreStatsAndAchievements();
            Debug.LogError(apiKey + " SUCCESS");
        }
        catch(GalaxyInstance.Error exc)
        {
            Debug.LogError("Achievement " + apiKey + " could not be unlocked for reason: " + exc);
        }
    }

    private class UserStatsAndAchievementsRetrieveListener : GlobalUserStatsAndAchievementsRetrieveListener
    {
        public override void OnUserStatsAndAchievementsRetrieveSuccess(GalaxyID userID)
        {
            GogGalaxyManager.Instance.AchievementsRetrieved = true;
            Debug.LogError("User " + userID + " stats and achievements retrieved");
        }

        public override void OnUserStatsAndAchievementsRetrieveFailure(GalaxyID userID, IUserStatsAndAchievementsRetrieveListener.FailureReason failureReason)
        {
            Debug.LogError("User " + userID + " stats and achievements could not be retrieved, for reason " + failureReason);
        }
    }

    private class AchievementChangeListener : GlobalAchievementChangeListener
    {
        public override void OnAchievementUnlocked(string name)
        {
            Debug.LogError("Achievement \"" + name + "\" unlocked");
        }
    }

    public class AuthenticationListener : GlobalAuthListener
    {
        public override void OnAuthSuccess()
        {
            // Kept in the static field that MyGalaxyID exposes; stats are then requested for this
            // user.
            myGalaxyID = GalaxyInstance.User().GetGalaxyID();

            Debug.LogError("Successfully signed in as user: " + myGalaxyID);

            Instance.StartStatsAndAchievements();
        }

        public override void OnAuthFailure(IAuthListener.FailureReason failureReason)
        {
            Debug.LogError("Login failure");
        }
        

        public override void OnAuthLost()
        {
            Debug.LogError("Auth lost");
        }
    }

    public class GogServicesConnectionStateListener : GlobalGogServicesConnectionStateListener
    {
        public override void OnConnectionStateChange(GogServicesConnectionState connected)
        {
            Debug.LogError("Connection state to GOG services changed to " + connected);
        }
    }
}

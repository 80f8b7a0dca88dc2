// Stand-in for GOG Galaxy's SDK (Galaxy.Api), the sign-in and achievements service, which no
// registry serves: only the members that GogGalaxyManager calls. No network: sign-in always
// succeeds for a new GalaxyID, and stats and achievements live in memory until Shutdown. Results
// reach the registered listeners only when the game calls ProcessData, as with the real SDK.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Galaxy.Api
{
    public class InitParams
    {
        public string ClientID { get; }
        public string ClientSecret { get; }

        public InitParams(string clientID, string clientSecret)
        {
            ClientID = clientID;
            ClientSecret = clientSecret;
        }
    }

    public class GalaxyID
    {
        readonly ulong id;

        public GalaxyID(ulong id)
        {
            this.id = id;
        }

        public override string ToString()
        {
            return id.ToString();
        }
    }

    public enum GogServicesConnectionState
    {
        Undefined,
        Connected,
        Disconnected
    }

    public interface IUser
    {
        void SignInGalaxy();
        GalaxyID GetGalaxyID();
    }

    public interface IStats
    {
        void RequestUserStatsAndAchievements();
        void SetAchievement(string name);
        void StoreStatsAndAchievements();
    }

    public static class GalaxyInstance
    {
        public class Error : Exception
        {
            public Error(string message) : base(message)
            {
            }
        }

        static Service service;
        internal static readonly List<GalaxyListener> Listeners = new List<GalaxyListener>();

        /// <summary>
        /// Throws Error for an empty client ID or secret.
        /// </summary>
        public static void Init(InitParams initParams)
        {
            if (string.IsNullOrEmpty(initParams.ClientID) || string.IsNullOrEmpty(initParams.ClientSecret))
            {
                throw new Error("invalid client credentials");
            }
            service = new Service();
        }

        public static IUser User()
        {
            return Running();
        }

        public static IStats Stats()
        {
            return Running();
        }

        /// <summary>
        /// Delivers what was queued before this call to the listeners registered now.
        /// </summary>
        public static void ProcessData()
        {
            Service running = Running();
            for (int n = running.Pending.Count; n > 0; n--)
            {
                running.Pending.Dequeue()();
            }
        }

        /// <summary>
        /// unloadModule is ignored in this stub, which only drops its in-memory service; in the SDK
        /// the flag chooses whether its native module is unloaded too.
        /// </summary>
        public static void Shutdown(bool unloadModule)
        {
            Running();
            service = null;
        }

        static Service Running()
        {
            if (service == null)
            {
                throw new Error("GalaxyInstance is not initialized");
            }
            return service;
        }

        class Service : IUser, IStats
        {
            public readonly Queue<Action> Pending = new Queue<Action>();
            GalaxyID user;
            bool retrieved;
            readonly HashSet<string> unlocked = new HashSet<string>();
            readonly List<string> unstored = new List<string>();

            void Queue<T>(Action<T> callback)
            {
                Pending.Enqueue(() =>
                {
                    foreach (T listener in Listeners.OfType<T>().ToList())
                    {
                        callback(listener);
                    }
                });
            }

            public void SignInGalaxy()
            {
                user = new GalaxyID((ulong)Random.Shared.NextInt64(1, long.MaxValue));
                Queue<GlobalAuthListener>(listener => listener.OnAuthSuccess());
                Queue<GlobalGogServicesConnectionStateListener>(listener => listener.OnConnectionStateChange(GogServicesConnectionState.Connected));
            }

            public GalaxyID GetGalaxyID()
            {
                return user;
            }

            public void RequestUserStatsAndAchievements()
            {
                GalaxyID userID = user;
                Pending.Enqueue(() => retrieved = true);
                Queue<GlobalUserStatsAndAchievementsRetrieveListener>(listener => listener.OnUserStatsAndAchievementsRetrieveSuccess(userID));
            }

            public void SetAchievement(string name)
            {
                if (!retrieved)
                {
                    throw new Error("stats and achievements have not been retrieved");
                }
                if (unlocked.Add(name))
                {
                    unstored.Add(name);
                }
            }

            public void StoreStatsAndAchievements()
            {
                foreach (string name in unstored)
                {
                    Queue<GlobalAchievementChangeListener>(listener => listener.OnAchievementUnlocked(name));
                }
                unstored.Clear();
            }
        }
    }

    /// <summary>
    /// Registered from construction until Dispose; only registered listeners get callbacks.
    /// </summary>
    public abstract class GalaxyListener : IDisposable
    {
        protected GalaxyListener()
        {
            GalaxyInstance.Listeners.Add(this);
        }

        public void Dispose()
        {
            GalaxyInstance.Listeners.Remove(this);
        }
    }

    public interface IAuthListener
    {
        enum FailureReason
        {
            Undefined,
            GalaxyServiceNotSignedIn
        }
    }

    public abstract class GlobalAuthListener : GalaxyListener
    {
        public abstract void OnAuthSuccess();
        public abstract void OnAuthFailure(IAuthListener.FailureReason failureReason);
        public abstract void OnAuthLost();
    }

    public abstract class GlobalGogServicesConnectionStateListener : GalaxyListener
    {
        public abstract void OnConnectionStateChange(GogServicesConnectionState connected);
    }

    public interface IUserStatsAndAchievementsRetrieveListener
    {
        enum FailureReason
        {
            Undefined,
            ConnectionFailure
        }
    }

    public abstract class GlobalUserStatsAndAchievementsRetrieveListener : GalaxyListener
    {
        public abstract void OnUserStatsAndAchievementsRetrieveSuccess(GalaxyID userID);
        public abstract void OnUserStatsAndAchievementsRetrieveFailure(GalaxyID userID, IUserStatsAndAchievementsRetrieveListener.FailureReason failureReason);
    }

    public abstract class GlobalAchievementChangeListener : GalaxyListener
    {
        public abstract void OnAchievementUnlocked(string name);
    }
}

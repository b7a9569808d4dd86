// Stand-in for Unity's engine modules used by the view: UnityEngine.SceneManagement (scene requests are
// carried out on the next StandInPlayerLoop.Tick), UnityEngine.U2D (SpriteAtlas, empty),
// UnityEngine.Networking (UnityWebRequest: no network, every request completes with an error),
// UnityEngine.SocialPlatforms and UnityEngine.Social (a local platform, never signed in),
// UnityEngine.CrashReportHandler (nothing kept) and UnityEngine.Analytics (recorded in memory, nothing sent),
// UnityEngine.Purchasing (+ .Extension: an empty product catalog; nothing is owned or bought), and
// placeholders so that imports of UnityEngine.Audio, UnityEngine.Assertions and
// UnityEngine.Serialization resolve.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        private readonly string _name;

        internal Scene(string name)
        {
            _name = name;
        }

        public string name
        {
            get { return _name; }
        }

        public GameObject[] GetRootGameObjects()
        {
            string sceneName = _name;
            return StandInPlayerLoop.AllGameObjects.Where(g => g && g.transform.parent == null && g._sceneName == sceneName).ToArray();
        }
    }

    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    /// <summary>
    /// Scene requests are carried out at the start of the next StandInPlayerLoop.Tick, as Unity does. A
    /// single load raises sceneUnloaded for each loaded scene, destroys its objects (except
    /// DontDestroyOnLoad ones) and makes the new scene the active one; an additive load adds the scene
    /// beside the others.
    /// </summary>
    public static class SceneManager
    {
        internal const string DontDestroyOnLoadSceneName = "DontDestroyOnLoad";

        private static string _activeSceneName = Environment.GetEnvironmentVariable("UNITY_START_SCENE") ?? "Untitled";
        private static readonly List<string> _loadedScenes = new List<string> { _activeSceneName };
        private static readonly List<(string name, LoadSceneMode mode, AsyncOperation operation)> _pending = new List<(string, LoadSceneMode, AsyncOperation)>();

        public static event Action<Scene> sceneUnloaded;

        public static int sceneCount
        {
            get { return _loadedScenes.Count; }
        }

        public static Scene GetActiveScene()
        {
            return new Scene(_activeSceneName);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            LoadSceneAsync(sceneName, mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var operation = new AsyncOperation();
            _pending.Add((sceneName, mode, operation));
            return operation;
        }

        internal static void PerformPendingLoad()
        {
            var requests = _pending.ToList();
            _pending.Clear();
            foreach (var request in requests)
            {
                if (request.mode == LoadSceneMode.Single)
                {
                    foreach (var loaded in _loadedScenes.ToList())
                    {
                        var old = new Scene(loaded);
                        foreach (var go in old.GetRootGameObjects())
                        {
                            Object.DestroyImmediate(go);
                        }
                        _loadedScenes.Remove(loaded);
                        sceneUnloaded?.Invoke(old);
                    }
                    _activeSceneName = request.name;
                }
                _loadedScenes.Add(request.name);
                request.operation.isDone = true;
            }
        }
    }
}

namespace UnityEngine.U2D
{
    /// <summary>No packed art headless: every lookup finds nothing.</summary>
    public class SpriteAtlas : Object
    {
        public Sprite GetSprite(string name)
        {
            return null;
        }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        public byte[] data { get; internal set; }

        public void Dispose()
        {
        }
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        public Texture2D texture
        {
            get
            {
                var t = new Texture2D(2, 2);
                if (data != null)
                {
                    t.LoadImage(data);
                }
                return t;
            }
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    /// <summary>No network access here: a sent request completes at once with an error and no data.</summary>
    public class UnityWebRequest : IDisposable
    {
        public UnityWebRequest(string url)
        {
        }

        public DownloadHandler downloadHandler { get; set; }
        public bool isDone { get; private set; }
        public string error { get; private set; }
        public ulong downloadedBytes { get; private set; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            isDone = true;
            error = "Cannot connect to destination host (no network in the headless stand-in)";
            downloadedBytes = 0;
            return new UnityWebRequestAsyncOperation { isDone = true };
        }

        public void Dispose()
        {
            downloadHandler?.Dispose();
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public enum UserState
    {
        Online,
        OnlineAndAway,
        OnlineAndBusy,
        Offline
    }

    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
        bool isFriend { get; }
        UserState state { get; }
        Texture2D image { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        void Authenticate(Action<bool> callback);
        void Authenticate(Action<bool, string> callback);
        void LoadFriends(Action<bool> callback);
        IUserProfile[] friends { get; }
        bool authenticated { get; }
        bool underage { get; }
    }

    public interface IScore
    {
        void ReportScore(Action<bool> callback);
        string leaderboardID { get; set; }
        long value { get; set; }
        DateTime date { get; }
        string formattedValue { get; }
        string userID { get; }
        int rank { get; }
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ShowAchievementsUI();
    }

    /// <summary>The platform in place when none is assigned: a local user that never signs in.</summary>
    internal class LocalSocialPlatform : ISocialPlatform
    {
        private readonly LocalUser _localUser = new LocalUser();

        public ILocalUser localUser
        {
            get { return _localUser; }
        }

        public void ShowAchievementsUI()
        {
            Debug.Log("ShowAchievementsUI: no social platform is signed in");
        }

        private class LocalUser : ILocalUser
        {
            public string userName { get { return "LocalUser"; } }
            public string id { get { return "0"; } }
            public bool isFriend { get { return false; } }
            public UserState state { get { return UserState.Offline; } }
            public Texture2D image { get { return null; } }
            public IUserProfile[] friends { get { return new IUserProfile[0]; } }
            public bool authenticated { get { return false; } }
            public bool underage { get { return false; } }

            public void Authenticate(Action<bool> callback)
            {
                callback?.Invoke(false);
            }

            public void Authenticate(Action<bool, string> callback)
            {
                callback?.Invoke(false, "No social platform available");
            }

            public void LoadFriends(Action<bool> callback)
            {
                callback?.Invoke(false);
            }
        }
    }
}

namespace UnityEngine
{
    public static class Social
    {
        private static SocialPlatforms.ISocialPlatform _active;

        public static SocialPlatforms.ISocialPlatform Active
        {
            get { return _active ?? (_active = new SocialPlatforms.LocalSocialPlatform()); }
            set { _active = value; }
        }

        public static SocialPlatforms.ILocalUser localUser
        {
            get { return Active.localUser; }
        }

        public static void ShowAchievementsUI()
        {
            Active.ShowAchievementsUI();
        }
    }
}

namespace UnityEngine.CrashReportHandler
{
    /// <summary>Nothing is reported headless.</summary>
    public static class CrashReportHandler
    {
        public static void SetUserMetadata(string key, string value)
        {
        }
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok
    }

    /// <summary>Nothing is sent: events are recorded in memory (StandInRecordedEvents) and answer Ok.</summary>
    public static class AnalyticsEvent
    {
        /// <summary>Stand-in record (not a Unity API): event names with their data.</summary>
        public static readonly List<KeyValuePair<string, IDictionary<string, object>>> StandInRecordedEvents = new List<KeyValuePair<string, IDictionary<string, object>>>();

        private static AnalyticsResult Record(string name, IDictionary<string, object> eventData)
        {
            StandInRecordedEvents.Add(new KeyValuePair<string, IDictionary<string, object>>(name, eventData ?? new Dictionary<string, object>()));
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult Custom(string eventName, IDictionary<string, object> eventData = null)
        {
            return Record(eventName, eventData);
        }

        public static AnalyticsResult ScreenVisit(string screenName, IDictionary<string, object> eventData = null)
        {
            var data = new Dictionary<string, object>(eventData ?? new Dictionary<string, object>()) { ["screen_name"] = screenName };
            return Record("screen_visit", data);
        }

        public static AnalyticsResult GameStart(IDictionary<string, object> eventData = null)
        {
            return Record("game_start", eventData);
        }

        public static AnalyticsResult GameOver(string levelName = null, IDictionary<string, object> eventData = null)
        {
            var data = new Dictionary<string, object>(eventData ?? new Dictionary<string, object>());
            if (levelName != null)
            {
                data["level_name"] = levelName;
            }
            return Record("game_over", data);
        }

        public static AnalyticsResult TutorialStart(string tutorialId = null, IDictionary<string, object> eventData = null)
        {
            return Record("tutorial_start", eventData);
        }

        public static AnalyticsResult TutorialStep(int stepIndex, string tutorialId = null, IDictionary<string, object> eventData = null)
        {
            var data = new Dictionary<string, object>(eventData ?? new Dictionary<string, object>()) { ["step_index"] = stepIndex };
            return Record("tutorial_step", data);
        }

        public static AnalyticsResult TutorialComplete(string tutorialId = null, IDictionary<string, object> eventData = null)
        {
            return Record("tutorial_complete", eventData);
        }
    }
}

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
    }

    public class PayoutDefinition
    {
        public PayoutDefinition(string typeString, string subtype, double quantity, string data)
        {
        }
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, string storeSpecificId, ProductType type, bool enabled, IEnumerable<PayoutDefinition> payouts)
        {
        }
    }

    public class ProductCatalogPayout
    {
        public string typeString { get; set; }
        public string subtype { get; set; }
        public double quantity { get; set; }
        public string data { get; set; }
    }

    public class ProductCatalogItem
    {
        public string id { get; set; }
        public ProductType type { get; set; }
        public List<ProductCatalogPayout> Payouts { get; } = new List<ProductCatalogPayout>();
    }

    /// <summary>
    /// The catalog is empty: no products are offered, so nothing can be owned or bought. A test may fill
    /// StandInDefaultCatalog (allProducts) itself.
    /// </summary>
    public class ProductCatalog
    {
        /// <summary>Stand-in setting (not a Unity API): the catalog LoadDefaultCatalog answers; empty.</summary>
        public static ProductCatalog StandInDefaultCatalog { get; set; } = new ProductCatalog();

        private readonly List<ProductCatalogItem> _products = new List<ProductCatalogItem>();

        public ICollection<ProductCatalogItem> allProducts
        {
            get { return _products; }
        }

        public static ProductCatalog LoadDefaultCatalog()
        {
            return StandInDefaultCatalog;
        }
    }
}

namespace UnityEngine.Purchasing.Extension
{
    public interface ICatalogProvider
    {
        void FetchProducts(Action<HashSet<ProductDefinition>> callback);
    }
}

namespace UnityEngine.Audio
{
    /// <summary>Placeholder so the namespace exists; the view uses nothing from it.</summary>
    public class AudioMixer : Object
    {
    }
}

namespace UnityEngine.Assertions
{
    /// <summary>Placeholder so the namespace exists; the view uses nothing from it.</summary>
    public static class Assert
    {
    }
}

namespace UnityEngine.Serialization
{
    /// <summary>Placeholder so the namespace exists; the view uses nothing from it.</summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute
    {
    }
}

// Stand-in for Unity's asset bundles, bundle caching, Android Java bridge and social platform. This is not a device:
// bundles hold no assets, the Java bridge is unavailable and the local user is signed out.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public partial class AssetBundle : Object
    {
        public Object LoadAsset(string name) => null;
        public AssetBundleRequest LoadAssetAsync(string name) => new AssetBundleRequest();
        public void Unload(bool unloadAllLoadedObjects) { Destroy(this); }
    }

    // Completes at once with no asset.
    public partial class AssetBundleRequest : AsyncOperation
    {
        internal AssetBundleRequest() { isDone = true; progress = 1f; }
        public Object asset => null;
    }

    public static partial class Caching
    {
        public static bool enabled { get; set; } = true;
        public static bool ready => true;
        public static bool IsVersionCached(string url, int version) => false;
    }

    public partial class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { throw new Exception("AndroidJavaObject: Java is not available on " + Application.platform); }
        protected AndroidJavaObject() { }
        public T Call<T>(string methodName, params object[] args) => throw new Exception("AndroidJavaObject: Java is not available");
        public T CallStatic<T>(string methodName, params object[] args) => throw new Exception("AndroidJavaObject: Java is not available");
        public void Dispose() { }
    }

    public partial class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { throw new Exception("AndroidJavaClass " + className + ": Java is not available on " + Application.platform); }
    }

    public static partial class Social
    {
        public static ISocialPlatform Active { get; set; } = new LocalSocialPlatform();
        public static ILocalUser localUser => Active.localUser;
        public static void ReportScore(long score, string board, Action<bool> callback) { Active.ReportScore(score, board, callback); }
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { Active.ReportProgress(achievementID, progress, callback); }
        public static void ShowAchievementsUI() { Active.ShowAchievementsUI(); }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public partial interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    public partial interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportScore(long score, string board, Action<bool> callback);
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void ShowAchievementsUI();
    }

    // No service to sign in to: the user stays signed out and every report fails.
    public partial class LocalSocialPlatform : ISocialPlatform, ILocalUser
    {
        public ILocalUser localUser => this;
        public bool authenticated => false;
        public void Authenticate(Action<bool> callback) { callback?.Invoke(false); }
        public void ReportScore(long score, string board, Action<bool> callback) { callback?.Invoke(false); }
        public void ReportProgress(string achievementID, double progress, Action<bool> callback) { callback?.Invoke(false); }
        public void ShowAchievementsUI() { }
    }
}

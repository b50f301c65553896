using Common.Setting;

namespace LINE.Network.Session
{
    public sealed class SessionManager
    {
        public static SessionManager Instance { get; } = new SessionManager();

        public string AuthKey { get; private set; }

        public string Mid { get; private set; }

        /// <summary>A background task's session: the calls it makes carry this user's access token.</summary>
        public void BackgroundLogin(string authKey, string mid)
        {
            AuthKey = authKey;
            Mid = mid;
        }

        /// <summary>The highest operation revision the app has stored; kept in the settings, so another process sees it.</summary>
        public long LastRevision
        {
            get => LastRevisionNonMemory;
            set => IsolatedStorageUtility.SetValue(nameof(LastRevision), value);
        }

        /// <summary>LastRevision read back from storage.</summary>
        public long LastRevisionNonMemory => IsolatedStorageUtility.GetValue<long>(nameof(LastRevision), 0L);

        public long BackgroundTaskLastRevision
        {
            get => IsolatedStorageUtility.GetValue<long>(nameof(BackgroundTaskLastRevision), 0L);
            set => IsolatedStorageUtility.SetValue(nameof(BackgroundTaskLastRevision), value);
        }
    }
}

using System;
using Common.Helper;
using LINE.Log;
using LINE.Modules.LIEModules;
using TalkBizModule.Database;

namespace DID.DBModule
{
    public static class DatabaseModuleLoader
    {
        internal static bool IsRegistered { get; private set; }

        /// <summary>Registers the database module, which DBManager needs before it opens the databases.</summary>
        public static void RegisterApiForInitial() => IsRegistered = true;
    }

    /// <summary>The signed-in user that the databases belong to.</summary>
    public sealed class ApplicationSetting
    {
        public static readonly ApplicationSetting appHelper = new ApplicationSetting();

        public string Mid => CredentialsManager.GetCredentialsPasswordValue("mid");
    }

    public sealed class DBManager
    {
        public static DBManager Instance { get; } = new DBManager();

        /// <summary>Opens LineDB and ChatDB of the user; false when the module is not registered, there is no user, or opening fails.</summary>
        public bool Initialize(ApplicationSetting setting)
        {
            var mid = setting.Mid;
            if (!DatabaseModuleLoader.IsRegistered || string.IsNullOrWhiteSpace(mid))
            {
                return false;
            }
            if (ModuleFacade.Instance.IsLoggingEnabled)
            {
                CommonLogger.Log.Debug("DBManager: opening the databases of " + mid);
            }
            LineDB.Instance.Mid = mid;
            ChatDB.Instance.Mid = mid;
            return LineDB.Instance.Init(string.Empty).Wait(TimeSpan.FromSeconds(5)) && ChatDB.Instance.Init(string.Empty).Wait(TimeSpan.FromSeconds(5));
        }
    }
}

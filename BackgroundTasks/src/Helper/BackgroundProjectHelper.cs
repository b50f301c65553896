/*
 * Singleton with setup helpers for background tasks: string lookup through XLTCommonUtility,
 * logger registration and database start-up.
 */
using AMPKit.Common.Utility;
using DID.DBModule;
using LINE.Log;
using LINE.Modules.LIEModules;
using System.Collections.Concurrent;

namespace BackgroundTasks.Helper
{
    public sealed class BackgroundProjectHelper
    {
        /// <summary>
        /// One shared instance, created once by the static property initializer.
        /// </summary>
        public static BackgroundProjectHelper Instance { get; } = new BackgroundProjectHelper();

        public string GetXLTValue(string key, params string[] values)
        {
            return XLTCommonUtility.GetXLTCommonValue(key, values);
        }

        public void InitializeLogger(string name)
        {
            CommonLogger.AddLogger(new AMPKit.WinPhone81.SystemLogger.TraceLogger(name));
        }

        /// <summary>
        /// Registers the module API and enables module logging before DBManager initializes;
        /// returns false only when that initialization fails.
        /// </summary>
        public bool InitializeDatabase()
        {
            DatabaseModuleLoader.RegisterApiForInitial();
            ModuleFacade.Instance.EnableLogging(true);

            if (!DBManager.Instance.Initialize(ApplicationSetting.appHelper))
            {
                return false;
            }

            return true;
        }
    }
}

using LINE.Log;
using Windows.ApplicationModel.AppService;

namespace Common.Audio
{
    /// <summary>The call manager: talks to the app through the app-service connection that a call task hands it.</summary>
    public static class Manager
    {
        public static AppServiceConnection Connection { get; private set; }

        public static void SetAppServiceConnection(AppServiceConnection connection)
        {
            Connection = connection;
            CommonLogger.Log.Info("Call manager: app service connection set");
        }

        /// <summary>Gives the connection back; one that the manager does not hold is left alone.</summary>
        public static void CancelAppServiceConnection(AppServiceConnection connection)
        {
            if (Connection == connection)
            {
                Connection = null;
                CommonLogger.Log.Info("Call manager: app service connection cancelled");
            }
        }
    }
}

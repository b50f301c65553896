namespace Common
{
    public static class Constants
    {
        public const string PUSH_MUTEX_NAME = "BackgroundPushMutex";
        public const string TOAST_MUTEX_NAME = "BackgroundToastMutex";

        /// <summary>Milliseconds a task waits for a process lock.</summary>
        public const int DefaultMutexTimeout = 10000;
    }
}

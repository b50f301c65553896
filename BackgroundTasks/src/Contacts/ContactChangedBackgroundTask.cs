/*
 * On a contact-change trigger, sets up a logger, logs the event and raises the shared
 * PhoneContactsChanged setting for code that reads it.
 */
using Windows.ApplicationModel.Background;
using LINE.Log;
using Common.Setting;
using BackgroundTasks.Helper;

namespace BackgroundTasks.Contacts
{
    sealed class ContactChangedBackgroundTask : IBackgroundTask
    {
        public void Run(IBackgroundTaskInstance taskInstance)
        {
            BackgroundProjectHelper2.Instance.InitializeLogger("BG_CONTACT_CHANGED_TASK");
            
            CommonLogger.Log.Debug("Contact changed!!!");

            CommonSettings.Instance.PhoneContactsChanged = true;
        }
    }
}

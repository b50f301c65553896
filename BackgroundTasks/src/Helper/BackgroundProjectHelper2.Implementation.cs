/*
 * Supplies a background task with the stored login values, localized text and database start-up,
 * all through one shared static instance. On phones the user id and auth token come from
 * isolated-storage registration; on other devices they come from the credentials manager under
 * fixed keys. InitializeDatabase reads AutoLoginUserMId and, off phone, the encrypted identity to
 * build the database key. Logging inside it happens only if InitializeLogger has already
 * succeeded. Both initializers set a flag on success, so later calls return early.
 */
using Common.Helper;
using Crypto;
using LINE.IsolatedStorage;
using LINE.Log;
using System;
using System.Collections.Generic;
using TalkBizModule.Database;
using Windows.ApplicationModel.Resources.Core;

namespace BackgroundTasks.Helper
{
    sealed partial class BackgroundProjectHelper2
    {
        /// <summary>
        /// Keys for reading stored credential password values; the phone branches of the id and
        /// token properties do not use them.
        /// </summary>
        private readonly string CREDENTIALS_PW_MID_KEY = "mid";
        private readonly string CREDENTIALS_PW_AUTH_TOKEN_KEY = "authToken";
        private readonly string CREDENTIALS_PW_ENCRYPTED_IDENTITY_KEY = "encryptedIdentity";

        #region Propertie
        /// <summary>
        /// A blank value here makes InitializeDatabase stop with a "no auto login" trace.
        /// </summary>
        public string AutoLoginUserMId
        {
            get
            {
                if (DeviceHelper.IsPhone)
                {
                    return LINE.IsolatedStorage.Registration.ProfileMid;
                }
                else
                {
                    return CredentialsManager.GetCredentialsPasswordValue(CREDENTIALS_PW_MID_KEY);
                }
            }
        }

        /// <summary>
        /// Has no phone branch, but InitializeDatabase reads it only when not on a phone.
        /// </summary>
        public string AutoLoginUserEncryptedIdentity
        {
            get
            {
                return CredentialsManager.GetCredentialsPasswordValue(CREDENTIALS_PW_ENCRYPTED_IDENTITY_KEY);
            }
        }

        public string AutoLoginUserAuthToken
        {
            get
            {
                if (DeviceHelper.IsPhone)
                {
                    return LINE.IsolatedStorage.Registration.AuthToken;
                }
                else
                {
                    return CredentialsManager.GetCredentialsPasswordValue(CREDENTIALS_PW_AUTH_TOKEN_KEY);
                }
            }
        }

        public static BackgroundProjectHelper2 Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Created once by the static initializer and exposed through Instance.
        /// </summary>
        static BackgroundProjectHelper2 _instance = new BackgroundProjectHelper2();
        #endregion

        #region Method
        /// <summary>
        /// An exception from Init is swallowed and leaves LoggerInitialized false, so a later call
        /// tries again.
        /// </summary>
        public void InitializeLogger(string name)
        {
            if (LoggerInitialized) return;

            try
            {
                CommonLogger.Init(DebugInfo.CommonLogConfigure,
                    name,
                    DeviceHelper.DeviceName);

                LoggerInitialized = true;
            }
            catch { }
        }
        

        /// <summary>
        /// Shared by every call after the first lookup of the resource subtree.
        /// </summary>
        static ResourceMap _resourceMap = null;
        /// <summary>
        /// Returns the key itself only when an exception occurs before any lookup result is
        /// assigned. For example, with key "K", values {"3"} and stored text "{0} new", it returns
        /// "3 new".
        /// </summary>
        public string GetXLTValue(string key, params string[] values)
        {
            string xlt = key;
            try
            {
                if (_resourceMap == null)
                {
                    _resourceMap = Windows.ApplicationModel.Resources.Core.ResourceManager.Current.MainResourceMap.GetSubtree("LINE.Locale/Resources");
                }

                // A new context on each call makes the lookup follow the current UI culture.
                ResourceContext context = new ResourceContext();
                context.Languages = new List<string> { CultureUtility.GetCurrentUICultureCode() };

                // With no values, the text is used as stored and is not passed through
                // string.Format, so braces in it cannot throw.
                if (values == null || values.Length == 0)
                {
                    xlt = _resourceMap.GetValue(key, context).ValueAsString;
                }
                else
                {
                    xlt = string.Format(_resourceMap.GetValue(key, context).ValueAsString, values);
                }

                // Falls back to English for a blank result; if that also throws, the blank first
                // result is returned rather than the key.
                if (string.IsNullOrWhiteSpace(xlt))
                {
                    context.Languages = new List<string> { "en" };

                    if (values == null || values.Length == 0)
                    {
                        xlt = _resourceMap.GetValue(key, context).ValueAsString;
                    }
                    else
                    {
                        xlt = string.Format(_resourceMap.GetValue(key, context).ValueAsString, values);
                    }
                }
            }
            catch { }

            return xlt;
        }

        /// <summary>
        /// Returns false without setting DbInitialized on a blank id, a blank key, the running
        /// check, a 5-second timeout or an exception, so a later call retries from the start.
        /// </summary>
        public bool InitializeDatabase()
        {
            if (DbInitialized) return true;

            try
            {
                String userMId = AutoLoginUserMId;
                if (string.IsNullOrWhiteSpace(userMId))
                {
                    if (LoggerInitialized)
                    {
                        CommonLogger.Log.Trace("no auto login");
                    }
                    return false;
                }

                string dbEncKey = string.Empty;
                if (!DeviceHelper.IsPhone)
                {
                    String protectedKey = AutoLoginUserEncryptedIdentity;
                    if (string.IsNullOrWhiteSpace(protectedKey))
                    {
                        if (LoggerInitialized)
                        {
                            CommonLogger.Log.Trace("key is null");
                        }
                        return false;
                    }
                    DeviceHelper.GetDeviceUniqueId();
                    // Ties the key to both the stored encrypted identity and this device, because
                    // it hashes their concatenation.
                    dbEncKey = SHA1.GetHashString(protectedKey + DeviceHelper.GetDeviceUniqueId());
                }
                var us = new UserSettings(userMId);
                // The mutex probe runs only when the user's settings list crashed databases.
                if (us.CrashedDatabase.Count > 0)
                {
                    // if the mutex is held, it means the app is running.
                    System.Threading.Mutex mutex = null;
                    try
                    {
                        // If no mutex with this name exists, the catch below swallows the
                        // exception and setup continues.
                        mutex = System.Threading.Mutex.OpenExisting("line_database");
                        // Waits up to 3000 ms; failing to acquire the mutex is read as the app
                        // still holding it.
                        if (!mutex.WaitOne(3000))
                        {
                            if (LoggerInitialized)
                            {
                                CommonLogger.Log.Debug("App is running.");
                            }
                            return false;
                        }

                        // Released at once, because the wait only probes whether the mutex is
                        // held.
                        mutex.ReleaseMutex();
                    }
                    catch (System.Threading.WaitHandleCannotBeOpenedException){ }
                    finally
                    {
                        // Runs on every path, including the early return above.
                        mutex?.Dispose();
                    }
                }

                // Mid is assigned before Init. ChatDB starts only after LineDB finishes within its
                // 5 seconds.
                LineDB.Instance.Mid = userMId;
                // Wait blocks this thread; a faulted task makes Wait throw, which the catch below
                // turns into false.
                if (!LineDB.Instance.Init(dbEncKey).Wait(TimeSpan.FromSeconds(5)))
                {
                    return false;
                }
                ChatDB.Instance.Mid = userMId;
                if (!ChatDB.Instance.Init(dbEncKey).Wait(TimeSpan.FromSeconds(5)))
                {
                    return false;
                }
                // Set only after both databases have finished initializing.
                DbInitialized = true;
            }
            catch (Exception e)
            {
                if (LoggerInitialized)
                {
                    CommonLogger.Log.Debug(e);
                }
                return false;
            }
            return true;
        }
        #endregion
    }
}

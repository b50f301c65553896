/*
 * Uploads pending report files from a "nelo" subfolder of the app's temporary folder to a
 * collector endpoint. Both entry points share __RunAsync, which checks for internet access, lists
 * the files, and handles at most ten per run. Blank files are deleted, and any other file is
 * deleted only after its upload returns status 200. Failures while listing or posting are
 * swallowed, so unsent files remain for a later run.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Windows.ApplicationModel.Background;
using Windows.Foundation;
using Windows.Networking.Connectivity;
using Windows.Storage;
using Windows.Web.Http;

namespace Nelo
{
    public sealed class ReportUploader : IBackgroundTask
    {
        private const string LogConfigure = "LogConfigure";
        private const string FolderName = "nelo";
        private const string NELO_URL = "http://log-collector.example/_store";

        private const int MaxSendCount = 10;

        /// <summary>
        /// The deferral keeps the background task alive across the await, and finally completes it
        /// even if __RunAsync throws.
        /// </summary>
        public async void Run(IBackgroundTaskInstance taskInstance)
        {
            var defferal = taskInstance.GetDeferral();
            try
            {
                await __RunAsync();
            }
            finally
            {
                defferal?.Complete();
            }
        }

        private async Task __RunAsync()
        {
            if (__IsConnectedToInternet())
            {
                var reportFiles = await __GetReportFilesAsync();
                if (reportFiles != null && reportFiles.Count > 0)
                {
                    // With 25 files, indices 0 to 9 are processed in GetFilesAsync order and the
                    // other 15 wait for later runs.
                    for (int index = 0; index < MaxSendCount && index < reportFiles.Count; index++)
                    {
                        var it = reportFiles[index];
                        var body = await FileIO.ReadTextAsync(it);
                        // Blank files are removed without being posted.
                        if (string.IsNullOrWhiteSpace(body))
                        {
                            await it.DeleteAsync();
                            continue;
                        }

                        var reportIssue = await __ReportAsync(body);
                        if (reportIssue)
                        {
                            await it.DeleteAsync();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Exposes the same work as an IAsyncAction for callers outside the background task.
        /// </summary>
        public IAsyncAction RunAsync() => __RunAsync().AsAsyncAction();

        /// <summary>
        /// Any exception, including the one EnsureSuccessStatusCode throws on non-success codes,
        /// leaves false, so the caller keeps the file.
        /// </summary>
        private async Task<bool> __ReportAsync(string body)
        {
            bool state = false;
            try
            {
                Uri uri = new(NELO_URL);
                using HttpClient httpClient = new();
                using var response = await httpClient.PostAsync(uri, new HttpStringContent(body));
                response.EnsureSuccessStatusCode();
                state = (int)response.StatusCode == 200;
            }
            catch (Exception)
            {
                // no-op
            }

            return state;
        }

        /// <summary>
        /// Returns null if the folder is missing or unreadable, and the caller treats that like an
        /// empty list.
        /// </summary>
        private async Task<IReadOnlyList<StorageFile>> __GetReportFilesAsync()
        {
            IReadOnlyList<StorageFile> storageFiles = null;
            try
            {
                var detailedFolder = await ApplicationData.Current.TemporaryFolder.GetFolderAsync(FolderName);
                storageFiles = await detailedFolder.GetFilesAsync();
            }
            catch (Exception)
            {
                // no-op
            }

            return storageFiles;
        }

        /// <summary>
        /// Only a profile reporting InternetAccess counts, so local or constrained connectivity
        /// skips the run.
        /// </summary>
        private bool __IsConnectedToInternet()
        {
            var connectionProfile = NetworkInformation.GetInternetConnectionProfile();
            return connectionProfile != null && connectionProfile.GetNetworkConnectivityLevel() == NetworkConnectivityLevel.InternetAccess;
        }
    }
}

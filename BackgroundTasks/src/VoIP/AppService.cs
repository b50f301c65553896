using LINE.Log;
using LINE.Pages;
using Windows.ApplicationModel.AppService;
using Windows.ApplicationModel.Background;
using Windows.Foundation.Collections;
using Windows.Networking.Sockets;


namespace BackgroundTasks.VoIP
{
    public sealed class AppService : IBackgroundTask
    {
        // The background task instance.
        private IBackgroundTaskInstance backgroundTaskInstance;

        // The defferal that allows the main page to wait until all code has run
        // when trying to receive a winrt event.
        private BackgroundTaskDeferral appServiceDeferral;

        // The app service connection passed as trigger details.
        private AppServiceConnection appServiceConnection;

        // The socket passed in the socket-activity trigger details.
        private DatagramSocket datagramSocket;

        public void Run(IBackgroundTaskInstance taskInstance)
        {
            CommonLogger.Log.Info("TapTest,VoIP.AppService Run");
            backgroundTaskInstance = taskInstance;
            // The deferral keeps the task alive for asynchronous requests, and it is completed
            // only when TriggerDetails does not carry an AppServiceConnection.
            appServiceDeferral = taskInstance.GetDeferral();

            // Retrieve the connection that was passed from the main
            // Windows Runtime app when it invoked the callee Windows
            // Runtime API app.
            var appServiceConnectionRef = taskInstance.TriggerDetails;

            // Verify if the connection reference is of the correct type.
            appServiceConnection = (appServiceConnectionRef as AppServiceTriggerDetails)?.AppServiceConnection;

            // If the AppServiceConnection is the type what we expect then
            // we proceed to register the request received event.
            if (appServiceConnection != null)
            {
                appServiceConnection.RequestReceived += AppServiceConnection_RequestReceived;
            }
            // If the AppServiceConnection is not as we expect, it is possible that
            // another app is trying to send a message while the application is activated;
            // do some clean up and ensure no dash in memory.
            else
            {
                appServiceDeferral.Complete();
            }

            // TriggerDetails is checked again for socket activity on a DatagramSocket, so one Run
            // can take either the app-service path or the socket path.
            datagramSocket = (appServiceConnectionRef as SocketActivityTriggerDetails)?.SocketInformation.DatagramSocket;
            if (datagramSocket != null)
            {

                this.datagramSocket.MessageReceived += ListenerMessageReceived;
            }

            // Runs for every trigger type, including after the deferral has already been
            // completed.
            IncomingCallManager.Initialize(this);
        }

        private void ListenerMessageReceived(DatagramSocket sender, DatagramSocketMessageReceivedEventArgs args)
        {
            CommonLogger.Log.Info("TapTest,Problem. receive something");
            // Unsubscribes after the first datagram, so later messages are not handled.
            this.datagramSocket.MessageReceived -= ListenerMessageReceived;
        }

        private async void AppServiceConnection_RequestReceived(AppServiceConnection sender, AppServiceRequestReceivedEventArgs args)
        {
            CommonLogger.Log.Info("TapTest,Problem");
            ValueSet response = new ValueSet();

            // The request deferral must be held across the await, or the request may close before
            // the response is sent.
            var deferral = args.GetDeferral();

            // Every request gets the same fixed reply, whatever it contains.
            response.Add("REPLY", "Hi from BG task");

            //send back the response
            await args.Request.SendResponseAsync(response);

            deferral.Complete();
        }


    }
}

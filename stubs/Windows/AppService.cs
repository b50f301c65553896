// Stand-in for the host (Windows Runtime): app-service connections, where the host is the
// calling side, socket activity, and datagram sockets over System.Net.Sockets.
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace Windows.ApplicationModel.AppService
{
    public sealed class AppServiceConnection
    {
        public event TypedEventHandler<AppServiceConnection, AppServiceRequestReceivedEventArgs> RequestReceived;

        /// <summary>The calling side: hands the message to the service; the response is null when the service completes the request without one.</summary>
        public Task<ValueSet> SendMessageAsync(ValueSet message)
        {
            var request = new AppServiceRequest(message);
            // Raises RequestReceived on this same connection, on the caller's thread, and yields a
            // bare ValueSet. In Windows, the request reaches the service's connection in another
            // process, and the result is an AppServiceResponse with a status.
            RequestReceived?.Invoke(this, new AppServiceRequestReceivedEventArgs(request));
            return request.Response.Task;
        }
    }

    public sealed class AppServiceRequest
    {
        internal AppServiceRequest(ValueSet message) => Message = message;

        internal TaskCompletionSource<ValueSet> Response { get; } = new TaskCompletionSource<ValueSet>();

        public ValueSet Message { get; }

        public Task SendResponseAsync(ValueSet message)
        {
            Response.TrySetResult(message);
            return Task.CompletedTask;
        }
    }

    public sealed class AppServiceDeferral
    {
        private readonly AppServiceRequest _request;

        internal AppServiceDeferral(AppServiceRequest request) => _request = request;

        public void Complete() => _request.Response.TrySetResult(null);
    }

    public sealed class AppServiceRequestReceivedEventArgs
    {
        internal AppServiceRequestReceivedEventArgs(AppServiceRequest request) => Request = request;

        public AppServiceRequest Request { get; }

        public AppServiceDeferral GetDeferral() => new AppServiceDeferral(Request);
    }

    public sealed class AppServiceTriggerDetails
    {
        public AppServiceTriggerDetails(AppServiceConnection connection) => AppServiceConnection = connection;

        public AppServiceConnection AppServiceConnection { get; }
    }
}

namespace Windows.ApplicationModel.Background
{
    /// <summary>What the host hands a task that socket activity started.</summary>
    public sealed class SocketActivityTriggerDetails
    {
        public SocketActivityTriggerDetails(Windows.Networking.Sockets.SocketActivityInformation socketInformation) => SocketInformation = socketInformation;

        public Windows.Networking.Sockets.SocketActivityInformation SocketInformation { get; }
    }
}

namespace Windows.Networking.Sockets
{
    public sealed class DatagramSocketMessageReceivedEventArgs
    {
        internal DatagramSocketMessageReceivedEventArgs()
        {
        }
    }

    public sealed class SocketActivityInformation
    {
        public SocketActivityInformation(DatagramSocket datagramSocket) => DatagramSocket = datagramSocket;

        public DatagramSocket DatagramSocket { get; }
    }

    public sealed class DatagramSocket
    {
        public event TypedEventHandler<DatagramSocket, DatagramSocketMessageReceivedEventArgs> MessageReceived;

        /// <summary>Binds to the port on 127.0.0.1 and raises MessageReceived for each datagram.</summary>
        public Task BindServiceNameAsync(string localServiceName)
        {
            // Binds only to loopback, whereas Windows binds on all local addresses. Each
            // datagram's content is dropped, and the event args carry no data.
            var client = new UdpClient(new IPEndPoint(IPAddress.Loopback, int.Parse(localServiceName)));
            Task.Run(async () =>
            {
                while (true)
                {
                    await client.ReceiveAsync();
                    MessageReceived?.Invoke(this, new DatagramSocketMessageReceivedEventArgs());
                }
            });
            return Task.CompletedTask;
        }
    }
}

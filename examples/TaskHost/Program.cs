// Does the OS's part for the app's background tasks: creates a task class by its full name (from
// BackgroundTasks or Nelo), hands it a task instance with the trigger details that the arguments
// give, calls Run, waits until the deferral completes (cancelling the instance when asked to) and
// prints what came back.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Windows.ApplicationModel.AppService;
using Windows.ApplicationModel.Background;
using Windows.Foundation.Collections;
using Windows.Networking.PushNotifications;
using Windows.Networking.Sockets;
using Windows.UI.Notifications;

internal static class Program
{
    private const string Usage = "usage: TaskHost <task class full name> [--raw CONTENT | --toast ARGUMENT [--reply TEXT] | --request KEY=VALUE | --trigger-connection | --datagram PORT] [--cancel-after MS]";

    private static int Main(string[] args)
    {
        // Tries the name in each assembly in turn, for example "X.Y, BackgroundTasks".
        // Type.GetType gives null when nothing is found, so the first hit wins, and a miss in both
        // ends with exit code 2.
        var type = args.Length == 0 ? null : new[] { "BackgroundTasks", "Nelo" }.Select(assembly => Type.GetType(args[0] + ", " + assembly)).FirstOrDefault(t => t != null);
        if (type == null)
        {
            Console.Error.WriteLine(args.Length == 0 ? Usage : "no such task: " + args[0]);
            return 2;
        }

        var options = new Dictionary<string, string>();
        for (var i = 1; i < args.Length; i++)
        {
            // An option takes the next argument as its value unless that starts with "--", and
            // otherwise gets an empty string. "--raw hi --cancel-after 500" gives raw "hi" and
            // cancel-after "500". A repeated option keeps its last value.
            options[args[i]] = i + 1 < args.Length && !args[i + 1].StartsWith("--") ? args[++i] : string.Empty;
        }

        object details = null;
        AppServiceConnection connection = null;
        // Only the first option matched, in this order, sets the trigger details; if none matches,
        // the task sees null TriggerDetails.
        if (options.TryGetValue("--raw", out var raw))
        {
            details = new RawNotification(raw);
        }
        else if (options.TryGetValue("--toast", out var argument))
        {
            var userInput = new ValueSet();
            if (options.TryGetValue("--reply", out var reply))
            {
                userInput["message"] = reply;
            }
            details = new ToastNotificationActionTriggerDetail(argument, userInput);
        }
        else if (options.ContainsKey("--request"))
        {
            // Only this branch keeps the connection, so a request is sent to it after Run returns.
            details = new AppServiceTriggerDetails(connection = new AppServiceConnection());
        }
        else if (options.ContainsKey("--trigger-connection"))
        {
            details = new AppServiceTriggerDetails(new AppServiceConnection());
        }
        else if (options.TryGetValue("--datagram", out var port))
        {
            var socket = new DatagramSocket();
            socket.BindServiceNameAsync(port).Wait();
            details = new SocketActivityTriggerDetails(new SocketActivityInformation(socket));
            Console.WriteLine("listening for datagrams on 127.0.0.1:" + port);
        }

        var instance = new BackgroundTaskInstance(details);
        // Run has already returned when the request is sent, so the task must subscribe to
        // RequestReceived inside Run.
        instance.StartAsync((IBackgroundTask)Activator.CreateInstance(type)).Wait();
        if (connection != null)
        {
            // Splits at the first '=' only: "a=b=c" sends key "a" with value "b=c", and a pair
            // with no '=' sends an empty value.
            var pair = options["--request"].Split(new[] { '=' }, 2);
            // Blocks until the task responds or completes the request's deferral, and a null
            // response prints nothing.
            var response = connection.SendMessageAsync(new ValueSet { [pair[0]] = pair.Length > 1 ? pair[1] : string.Empty }).Result;
            foreach (var entry in response ?? new ValueSet())
            {
                Console.WriteLine($"reply: {entry.Key} = {entry.Value}");
            }
        }

        if (options.TryGetValue("--cancel-after", out var milliseconds))
        {
            // A missing number leaves an empty value, which int.Parse rejects with an exception.
            Thread.Sleep(int.Parse(milliseconds));
            Console.WriteLine("cancelling the task instance");
            instance.Cancel();
        }

        // With --request, the run ends after the reply and does not wait for the task's deferral.
        if (connection == null)
        {
            // Checked after Run returns, so a deferral taken in Run is waited for.
            instance.WhenCompleted().Wait();
            Console.WriteLine("task completed: " + type.FullName);
        }
        return 0;
    }
}

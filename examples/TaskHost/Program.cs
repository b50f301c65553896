// Does the OS's part for the app's background tasks: creates a task class by its full name (from
// BackgroundTasks or Nelo), hands it a task instance with the trigger details that the arguments
// give, calls Run, waits until the deferral completes and prints what came back.
using System;
using System.Linq;
using Windows.ApplicationModel.Background;

internal static class Program
{
    private static int Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.Error.WriteLine("usage: TaskHost <task class full name>");
            return 2;
        }

        var type = new[] { "BackgroundTasks", "Nelo" }.Select(assembly => Type.GetType(args[0] + ", " + assembly)).FirstOrDefault(t => t != null);
        if (type == null)
        {
            Console.Error.WriteLine("no such task: " + args[0]);
            return 1;
        }

        var instance = new BackgroundTaskInstance();
        instance.RunAsync((IBackgroundTask)Activator.CreateInstance(type)).Wait();
        Console.WriteLine("task completed: " + type.FullName);
        return 0;
    }
}

// The web view's part for the ChannelModule: creates WindowsPhoneNative with a callback that
// prints, and calls notify with each argument, as a page's script would.
using System;
using ChannelModule;

internal static class Program
{
    private static void Main(string[] args)
    {
        var native = new WindowsPhoneNative(parameter => Console.WriteLine("callback: " + parameter));
        foreach (var arg in args)
        {
            native.notify(arg);
        }
    }
}

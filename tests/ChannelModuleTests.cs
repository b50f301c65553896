/*
 * Checks that WindowsPhoneNative.notify writes a "[Cordova][ScriptNotify]" trace line for each
 * message and hands the message to the callback given at construction, even when that callback is
 * null.
 */
using System.Collections.Generic;
using ChannelModule;
using Xunit;

public class ChannelModuleTests : TestEnvironment
{
    [Fact]
    public void NotifyTracesAndCallsTheCallback()
    {
        var received = new List<string>();
        new WindowsPhoneNative(received.Add).notify("x");

        Assert.Equal(new[] { "x" }, received);
        Assert.Contains("[Cordova][ScriptNotify] x", LogLines);
    }

    [Fact]
    public void NotifyWithoutAHandlerStillTraces()
    {
        new WindowsPhoneNative(null).notify("y");

        Assert.Contains("[Cordova][ScriptNotify] y", LogLines);
    }
}

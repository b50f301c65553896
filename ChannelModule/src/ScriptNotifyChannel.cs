/*
 * Passes strings sent from web script to one delegate given at construction. WindowsPhoneNative
 * wraps a ScriptNotifyChannel, which registers that delegate in a Windows Runtime event token
 * table. Each notify call logs the string and then invokes whatever handlers the table holds. The
 * two interfaces declare the activation factory and the instance member that script can call.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Metadata;

namespace ChannelModule
{
    [AllowForWeb]
	[Version(16777216)]
	[Activatable(typeof(IWindowsPhoneNativeFactory), 16777216u)]
	[MarshalingBehavior(MarshalingType.Agile)]
	[Threading(ThreadingModel.Both)]
	public sealed class WindowsPhoneNative : IWindowsPhoneNativeClass, IStringable
	{
		/// <summary>
		/// Created once in the constructor; every notify call goes through it.
		/// </summary>
		private readonly ScriptNotifyChannel _channel;

		public WindowsPhoneNative([In]  ScriptNotifyDelegate scriptNotify) => _channel = new ScriptNotifyChannel(scriptNotify);
		public void notify([In]  string parameter) => _channel.notify(parameter);
		string IStringable.ToString() => _channel.ToString();
	}

    [AllowForWeb]
	[MarshalingBehavior(MarshalingType.Agile)]
	[Threading(ThreadingModel.Both)]
	[Version(16777216)]
	[Activatable(typeof(IWindowsPhoneNativeFactory), 16777216u)]
    internal sealed class ScriptNotifyChannel: IWindowsPhoneNativeClass
	{
	    /// <summary>
	    /// Starts null; GetOrCreateEventRegistrationTokenTable takes it by ref so the table is
	    /// created on first use and stored back here.
	    /// </summary>
	    EventRegistrationTokenTable<ScriptNotifyDelegate> ScriptNotify_EventTable;

	    private EventRegistrationToken add_ScriptNotify(ScriptNotifyDelegate value)
	    {
	        return EventRegistrationTokenTable<ScriptNotifyDelegate>.GetOrCreateEventRegistrationTokenTable(ref ScriptNotify_EventTable).AddEventHandler(value);
	    }

	    private void remove_ScriptNotify(EventRegistrationToken value)
	    {
	        EventRegistrationTokenTable<ScriptNotifyDelegate>.GetOrCreateEventRegistrationTokenTable(ref ScriptNotify_EventTable).RemoveEventHandler(value);
	    }
		
		public ScriptNotifyChannel([In]  ScriptNotifyDelegate scriptNotify) {
		    // WindowsRuntimeMarshal calls add_ScriptNotify and keeps the returned token, so
		    // remove_ScriptNotify can later remove the same handler.
		    WindowsRuntimeMarshal.AddEventHandler<ScriptNotifyDelegate>(add_ScriptNotify, remove_ScriptNotify, scriptNotify);
        }
		public void notify([In]  string parameter) 
		{
		    // Tracing comes before dispatch, so each string is logged even when no handler is
		    // registered.
		    LINE.Log.CommonLogger.Log.Trace("[Cordova][ScriptNotify] " + parameter);
		    // InvocationList is null when the table holds no handlers, and the null-conditional
		    // call then skips the invoke.
		    EventRegistrationTokenTable<ScriptNotifyDelegate>.GetOrCreateEventRegistrationTokenTable(ref ScriptNotify_EventTable).InvocationList?.Invoke(parameter); 
		}
	}
	
	[Version(16777216)]
	[Windows.Foundation.Metadata.Guid(3276109305, 19963, 21523, 112, 45, 252, 197, 182, 226, 27, 9)]
	[ExclusiveTo(typeof(WindowsPhoneNative))]
	internal interface IWindowsPhoneNativeFactory
	{
		WindowsPhoneNative CreateWindowsPhoneNative([In]  ScriptNotifyDelegate scriptNotify);
	}
	
	[Version(16777216)]
	[Windows.Foundation.Metadata.Guid(2419482456, 8428, 23780, 84, 32, 243, 164, 164, 87, 223, 66)]
	[ExclusiveTo(typeof(WindowsPhoneNative))]
	internal interface IWindowsPhoneNativeClass
	{
		void notify([In]  string parameter);
	}
	
	[Version(16777216)]
	[Windows.Foundation.Metadata.Guid(202115192, 60028, 22671, 103, 255, 157, 9, 244, 171, 190, 247)]
	public delegate void ScriptNotifyDelegate([In]  string parameter);
}

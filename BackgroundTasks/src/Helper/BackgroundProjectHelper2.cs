/*
 * Declares the helper's Windows Runtime-style type: the attributes make it activatable, agile and
 * usable from both threading models, with Instance exposed as a static member through
 * IBackgroundProjectHelperStatic. The two flags are read by the implementation part to skip work
 * that has already succeeded.
 */
using System;
using Windows.Foundation.Metadata;

namespace BackgroundTasks.Helper
{
    [Version(0x01000000)]
    [Activatable( 0x01000000)]
    [Static(typeof(IBackgroundProjectHelperStatic), 0x01000000)]
    [MarshalingBehavior(MarshalingType.Agile)]
    [Threading(ThreadingModel.Both)]
    internal sealed partial class BackgroundProjectHelper2 : IBackgroundProjectHelperClass
    {
        internal bool LoggerInitialized { get; set; }

        internal bool DbInitialized { get; set; }
    }

    internal interface IBackgroundProjectHelperClass
    {
        string AutoLoginUserMId { get; }
        string AutoLoginUserEncryptedIdentity { get; }
        string AutoLoginUserAuthToken { get; }
        void InitializeLogger(string name);
        string GetXLTValue(string key, params string[] values);
        bool InitializeDatabase();
    }

    internal interface IBackgroundProjectHelperStatic
    {
        BackgroundProjectHelper2 Instance { get; }
    }
}

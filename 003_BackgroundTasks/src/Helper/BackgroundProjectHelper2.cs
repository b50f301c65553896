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
    }
}

/*
 * Declares an empty data-contract call-info type and its marker interface.
 */
using System.Runtime.Serialization;

namespace BackgroundTasks.Push
{
    [DataContract]
    internal sealed class IncomingCallInfo : IIncomingCallInfoClass
    {
        
    }

    internal interface IIncomingCallInfoClass
    {
    }
}

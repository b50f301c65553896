namespace Thrift.Model
{
    public enum UserDefineErrorCode { NONE, SERVER_ERROR, E2EE_CONFIRM_FAILED }

    /// <summary>A call's outcome: ResultData on success; on a server error, ErrorCode SERVER_ERROR and the server's code.</summary>
    public sealed class ResponseData
    {
        public UserDefineErrorCode ErrorCode { get; set; }
        public Thrift.Service.ErrorCode ServerErrorCode { get; set; }
        public object ResultData { get; set; }
        public bool HasError => ErrorCode != UserDefineErrorCode.NONE;
    }
}

namespace LINE.Network.Connection
{
    public static class ConnectionUrls
    {
        public const string DEFAULT_TALK_SERVER_HOST = "https://talk.example";

        /// <summary>A stored host, which wins over the default one.</summary>
        public static string TALK_STORED_SERVER_HOST { get; set; }

        public static string TALK_SERVER_HOST => string.IsNullOrEmpty(TALK_STORED_SERVER_HOST) ? DEFAULT_TALK_SERVER_HOST : TALK_STORED_SERVER_HOST;
    }
}

namespace com.TORDATRA.BrireRen
{
    /// <summary>
    /// One transfer protocol to a server, as WorkerClass uses it: connect, list, send and fetch
    /// files, delete them on the server. Every call leaves its error text in LastError.
    /// </summary>
    interface IServerProtocoll
    {
        string LastError { get; set; }
        bool IsConnected { get; }
        bool IsInProgress { get; }

        bool Connect();
        bool Disconnect();
        bool ListFiles(out ServerFileInfo[] files);
        bool ListDirectories(out ServerFileInfo[] dirs);
        bool Exists(ServerFileInfo file);
        bool Put(ServerFileInfo file);
        bool Get(ServerFileInfo file);
        bool Delete(ServerFileInfo file);
    }
}

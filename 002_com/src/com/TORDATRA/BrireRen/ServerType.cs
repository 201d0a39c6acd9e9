namespace com.TORDATRA.BrireRen
{
    /// <summary>
    /// The protocol of a settings block, its "type" attribute.
    /// </summary>
    enum ServerType
    {
        sftp,
        ftp,
        webdav
    }
}

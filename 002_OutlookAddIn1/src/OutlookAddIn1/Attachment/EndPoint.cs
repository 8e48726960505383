namespace OutlookAddIn1.Attachment
{
    /// <summary>
    /// The server endpoint an upload goes to.
    /// </summary>
    public enum EndPoint
    {
        /// <summary>A normal or encrypted transfer.</summary>
        SEND_OUTLOOK_TRANSFER,
        /// <summary>A mail the server sends itself under NTA 7516.</summary>
        NTA7516_SEND
    }
}

namespace OutlookAddIn1.NTA7516
{
    /// <summary>
    /// The send method chosen in the MailOptionView when NTA 7516 is on.
    /// </summary>
    public enum SendMailOption
    {
        /// <summary>The server sends the mail under NTA 7516.</summary>
        DEFAULT,
        /// <summary>An encrypted CaldeDor message.</summary>
        SECURE,
        /// <summary>A plain mail whose attachments go through CaldeDor.</summary>
        NORMAL
    }
}

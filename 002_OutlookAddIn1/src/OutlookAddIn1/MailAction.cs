namespace OutlookAddIn1
{
    /// <summary>
    /// What one send does with a message; a mail keeps a unique list of these in its
    /// MailActionManager.
    /// </summary>
    public enum MailAction
    {
        /// <summary>The message itself is stored at the server and the mail gets the encryption text.</summary>
        ENCRYPT,
        /// <summary>The mail carries an invite link that is registered at the server.</summary>
        INVITE,
        /// <summary>The attachments are uploaded and replaced by a download link.</summary>
        SEND_ATTACHMENTS,
        /// <summary>The server sends the mail itself under NTA 7516.</summary>
        SEND_NTA7516
    }
}
